/*
 * Forwards IKEv2 VPN commands and the state query to an IIkeV2Service through the Invoke method
 * inherited from ServiceChannelWithCallback, and turns the IIkeV2EventsCallback callbacks into
 * .NET events. Connect, Disconnect and DeleteConnection pass along the current OS username. The
 * state and error events pair their payload with the last initiating Windows username as a named
 * tuple.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Infrastructure.ServiceChannel;
using LorbeRel.Teams.ServiceContracts.Vpn.IkeV2;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;

namespace LorbeRel.Teams.Infrastructure.Vpn
{
    /// <summary>
    /// Communicates with the IkeV2 service.
    /// </summary>
    public class IkeV2VpnService :
        ServiceChannelWithCallback<IIkeV2Service>,
        IIkeV2EventsCallback
    {
        public IkeV2VpnService(IEvents events, ILog log, IInprocChannelFactory channelFactory) 
            : base(events, log, channelFactory, "LorbeRelTeams/IkeV2VpnService")
        {
        }
        
        public Task Disconnect(string currentOsUsername)
        {
            return Invoke(c => c.Disconnect(currentOsUsername));
        }

        public Task Connect(IkeV2VpnConnectionConfig connectionConfig, string currentOsUsername)
        {
            return Invoke(c => c.Connect(connectionConfig, currentOsUsername));
        }
        
        public Task DeleteConnection(string currentOsUsername)
        {
            return Invoke(c => c.DeleteConnection(currentOsUsername));
        }

        /// <summary>
        /// Awaits Invoke and hands back the State/LastInitiatorWindowsUsername tuple that
        /// GetCurrentConnection on the service produced.
        /// </summary>
        public async Task<(VpnConnection State, string LastInitiatorWindowsUsername)> GetCurrentState()
        {
            return await Invoke(c => c.GetCurrentConnection());
        }
        
        #region IIkeV2EventsCallback
        public event EventHandler<(IkeV2Error Error, string LastInitiatorWindowsUsername)> OnErrorOccured;
        public event EventHandler<(VpnConnection State, string LastInitiatorWindowsUsername)> OnStateChanged;

        /// <summary>
        /// The callback methods only re-raise their arguments as tuple events. When nothing is
        /// subscribed, the null-conditional call drops them.
        /// </summary>
        public void ErrorOccured(IkeV2Error error, string lastInitiatorWindowsUsername)
        {
            OnErrorOccured?.Invoke(this, (error, lastInitiatorWindowsUsername));
        }

        public void StateChanged(VpnConnection state, string lastInitiatorWindowsUsername)
        {
            OnStateChanged?.Invoke(this, (state, lastInitiatorWindowsUsername));
        }
        #endregion
    }
}
