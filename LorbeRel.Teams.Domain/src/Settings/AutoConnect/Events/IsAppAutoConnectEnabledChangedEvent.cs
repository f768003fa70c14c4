/*
 * Carries the new value of the app auto-connect switch after it is stored or loaded.
 */
namespace LorbeRel.Teams.Domain.Settings.AutoConnect.Events
{
    public class IsAppAutoConnectEnabledChangedEvent
    {
        public IsAppAutoConnectEnabledChangedEvent(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }
}
