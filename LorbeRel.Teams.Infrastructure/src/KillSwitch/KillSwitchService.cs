/*
 * Sends kill switch block and unblock requests to the service over a one-way channel registered as
 * "LorbeRelTeams/KillSwitchService". Each public method hands the base class's Invoke a lambda
 * that runs the contract call inside SafeInvoke. That way a fault carrying kill switch details
 * reaches callers as a domain KillSwitchException.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.KillSwitch;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Infrastructure.ServiceChannel;
using LorbeRel.Teams.ServiceContracts.KillSwitch;
using LorbeRel.Teams.ServiceContracts.Vpn.IkeV2;

namespace LorbeRel.Teams.Infrastructure.KillSwitch
{
    /// <summary>
    /// Communicates with the KillSwitch service.
    /// </summary>
    public class KillSwitchService : ServiceChannelOneWay<ServiceContracts.KillSwitch.IKillSwitchService>, Domain.KillSwitch.IKillSwitchService
    {
        public KillSwitchService(IEvents events, ILog log, IInprocChannelFactory channelFactory)
            : base(events, log, channelFactory, "LorbeRelTeams/KillSwitchService")
        {
        }

        public Task BlockNonVpnTraffic()
        {
            // The contract method is passed as a Func<Task> rather than called here, so SafeInvoke
            // can await it inside its try and see the typed fault.
            return Invoke(client => SafeInvoke(client.BlockNonVpnTraffic));
        }

        public Task StopBlockingTraffic()
        {
            return Invoke(client => SafeInvoke(client.StopBlockingTraffic));
        }

        /// <summary>
        /// Turns a service fault carrying kill switch details into a domain KillSwitchException
        /// with the Win32 error code; other exceptions pass through unchanged.
        /// </summary>
        private async Task SafeInvoke(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (FaultException<ServiceContracts.Exceptions.KillSwitchApiExceptionDetails> e)
            {
                // The fault's Reason text is preferred, with Message used when Reason is null. The
                // original fault is kept as the inner exception, and its Win32 code travels with
                // it.
                throw new KillSwitchException(
                    e.Reason?.ToString() ?? e.Message,
                    e,
                    e.Detail.Win32ErrorCode,
                    Log.Error);
            }
        }
    }
}
