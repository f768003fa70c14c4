/*
 * Manual connect event under the VPN category, labelled from a Gateway and the chosen protocol
 * setting.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Settings.Protocol;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class VpnConnect : AnalyticEventBase
    {
        public VpnConnect(Gateway gateway, VpnProtocolSetting vpnProtocolSetting)
        {
            // A Shared gateway includes its Name in backticks, while every other type reads
            // "organization Gateway". The gateway must be non-null because its Type is read.
            Label = gateway.Type == GatewayType.Shared
                ? $"Connect to shared Gateway `{gateway.Name}` using `{vpnProtocolSetting.ToAnalyticsString()}`"
                : $"Connect to organization Gateway using `{vpnProtocolSetting.ToAnalyticsString()}`";
        }

        public override string Category => Analytics.Category.VPN;
        public override string Action => AppAction.Connect;
        public override string Label { get; }
    }
}
