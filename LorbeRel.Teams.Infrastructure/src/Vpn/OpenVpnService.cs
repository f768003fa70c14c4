/*
 * Forwards OpenVPN connect, disconnect and state-query calls to an IOpenVpnService through the
 * Invoke method inherited from ServiceChannelWithCallback. It also turns the
 * IOpenVpnEventsCallback callbacks into .NET events, which OpenVpnAdapter subscribes to and maps
 * to domain types. Connect and Disconnect pass along the current OS username, and the events pair
 * their payload with the last initiating Windows username.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Infrastructure.ServiceChannel;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.ServiceContracts.Vpn.OpenVpn;

namespace LorbeRel.Teams.Infrastructure.Vpn
{
    /// <summary>
    /// Communicates with the OpenVpn service.
    /// </summary>
    public class OpenVpnService :
        ServiceChannelWithCallback<IOpenVpnService>,
        IOpenVpnEventsCallback
    {
        public OpenVpnService(IEvents events, ILog log, IInprocChannelFactory channelFactory) 
            : base(events, log, channelFactory, "LorbeRelTeams/OpenVpnService")
        {
        }
     
        public Task Disconnect(string currentOsUsername)
        { 
            return Invoke(c => c.Disconnect(currentOsUsername));
        }
            
        /// <summary>
        /// The config is passed to the service unchanged; nothing here inspects or validates it.
        /// </summary>
        public Task Connect(OpenVpnConnectionConfig connectionConfig, string currentOsUsername)
        {
            return Invoke(c => c.Connect(connectionConfig, currentOsUsername));
        }
        
        public async Task<(VpnConnection State, string LastInitiatorWindowsUsername)> GetCurrentState()
        {
            return await Invoke(c => c.GetCurrentConnection());
        }
        
        #region IOpenVpnEventsCallback
        public event EventHandler<(OpenVpnError Error, string LastInitiatorWindowsUsername)> OnErrorOccured;
        public event EventHandler<(VpnConnection State, string LastInitiatorWindowsUsername)> OnStateChanged;

        /// <summary>
        /// Both callback methods only re-raise their arguments as a tuple event. When nothing is
        /// subscribed, the null-conditional call does nothing.
        /// </summary>
        public void ErrorOccured(OpenVpnError error, string lastInitiatorWindowsUsername)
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
