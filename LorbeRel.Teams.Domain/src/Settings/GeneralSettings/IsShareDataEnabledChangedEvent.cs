/*
 * Carries the data sharing value when it is loaded or set.
 */
namespace LorbeRel.Teams.Domain.Settings.GeneralSettings
{
    public class IsShareDataEnabledChangedEvent
    {
        public IsShareDataEnabledChangedEvent(bool newValue)
        {
            NewValue = newValue;
        }
        public bool NewValue { get; }
    }
}
