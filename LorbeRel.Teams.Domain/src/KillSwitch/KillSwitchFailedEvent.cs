/*
 * Reports which kill-switch action failed, together with the domain exception caught while running
 * it.
 */
using LorbeRel.Teams.Domain.Exceptions;

namespace LorbeRel.Teams.Domain.KillSwitch
{
    public class KillSwitchFailedEvent
    {
        public readonly KillSwitchAction FailedAction;
        public readonly DomainException Exception;
        public KillSwitchFailedEvent(KillSwitchAction failedAction, DomainException ex)
        {
            FailedAction = failedAction;
            Exception = ex;
        }
    }
}
