/*
 * Carries the new value of the VPN notifications setting after it is stored or loaded.
 */
namespace LorbeRel.Teams.Domain.Settings.GeneralSettings
{
    public class AreVpnNotificationsEnabledChangedEvent
    {
        public AreVpnNotificationsEnabledChangedEvent(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }
}
