/*
 * Stored user settings record. A new instance gives the defaults used when nothing is stored: kill
 * switch and VPN notifications on, auto-connect and threat block off, no gateway, and an empty
 * trusted network list.
 */
using LorbeRel.Teams.Domain.Settings.Protocol;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Settings
{
    public class SettingsModel
    {
        public bool IsAppAutoConnectEnabled { get; set; }
        public bool IsWiFiAutoConnectEnabled { get; set; }
        public int? AutoConnectToGatewayId { get; set; }
        public List<string> TrustedNetworks { get; set; } = new List<string>();
        public bool IsShareDataEnabled => true;
        public VpnProtocolSetting SelectedVpnProtocol { get; set; }
        public bool IsKillSwitchEnabled { get; set; } = true;
        public bool IsThreatBlockEnabled { get; set; }
        public bool AreVpnNotificationsEnabled { get; set; } = true;
    }
}
