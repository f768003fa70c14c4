/*
 * Carries the selected VPN protocol after it is stored or loaded.
 */
namespace LorbeRel.Teams.Domain.Settings.Protocol
{
    public class VpnProtocolSettingChangedEvent
    {
        public VpnProtocolSettingChangedEvent(VpnProtocolSetting newValue)
        {
            NewValue = newValue;
        }

        public VpnProtocolSetting NewValue { get; }
    }
}
