/*
 * Carries the new kill switch value after it is stored or loaded.
 */
namespace LorbeRel.Teams.Domain.Settings.GeneralSettings
{
    public class IsKillSwitchEnabledChangedEvent
    {
        public IsKillSwitchEnabledChangedEvent(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }
}
