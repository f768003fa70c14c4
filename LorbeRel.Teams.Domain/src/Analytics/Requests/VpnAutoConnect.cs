/*
 * Auto-connect event under the VPN category, labelled from a Gateway and the protocol setting.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Settings.Protocol;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class VpnAutoConnect : AnalyticEventBase
    {
        public VpnAutoConnect(Gateway gateway, VpnProtocolSetting vpnProtocolSetting)
        {
            // Only a Shared gateway puts its Name in the label, as in "Auto-connect to shared
            // Gateway `Edge-1` using `...`". Private and any other type omit the name. The gateway
            // is dereferenced, so it must not be null.
            Label = gateway.Type == GatewayType.Shared
                ? $"Auto-connect to shared Gateway `{gateway.Name}` using `{vpnProtocolSetting.ToAnalyticsString()}`"
                : $"Auto-connect to organization Gateway using `{vpnProtocolSetting.ToAnalyticsString()}`";
        }

        public override string Category => Analytics.Category.VPN;
        public override string Action => AppAction.AutoConnect;
        public override string Label { get; }
    }
}
