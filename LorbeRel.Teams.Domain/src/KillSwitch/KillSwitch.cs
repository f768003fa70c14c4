/*
 * Turns the kill switch on or off through the kill-switch service and reports domain failures as
 * events instead of exceptions.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;

namespace LorbeRel.Teams.Domain.KillSwitch
{
    public class KillSwitch : IKillSwitch
    {
        private readonly IKillSwitchService _killSwitchService;
        private readonly IEvents _events;

        public KillSwitch(IKillSwitchService killSwitchService, 
            IEvents events)
        {
            _killSwitchService = killSwitchService;
            _events = events;
        }

        public Task Enable()
        {
            return SafeInvoke(_killSwitchService.BlockNonVpnTraffic, KillSwitchAction.Enable);
        }
        public Task Disable()
        {
            return SafeInvoke(_killSwitchService.StopBlockingTraffic, KillSwitchAction.Disable);
        }

        /// <summary>
        /// A DomainException is caught and published as a KillSwitchFailedEvent that names the
        /// action, so the returned task completes normally. Other exceptions still propagate to the
        /// caller.
        /// </summary>
        private async Task SafeInvoke(Func<Task> action, KillSwitchAction killSwitchAction)
        {
            try
            {
                await action();
            }
            catch (DomainException ex)
            {
                _events.PublishAndForget(new KillSwitchFailedEvent(killSwitchAction, ex));
            }
        }
    }
}
