/*
 * Carries the new value of the Wi-Fi auto-connect switch after it is stored or loaded.
 */
namespace LorbeRel.Teams.Domain.Settings.AutoConnect.Events
{
    public class IsWiFiAutoConnectEnabledChangedEvent
    {
        public IsWiFiAutoConnectEnabledChangedEvent(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }
}
