/*
 * Connected event under the VPN category, built from VpnStateGatewayInfo rather than a Gateway.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class VpnConnected : AnalyticEventBase
    {
        public VpnConnected(VpnStateGatewayInfo gatewayInfo)
        {
            // The protocol comes from gatewayInfo.VpnProtocol, not from a separate argument. Only
            // the Shared type shows DisplayName, and a null gatewayInfo throws here.
            Label = gatewayInfo.Type == GatewayType.Shared
                ? $"Connected to shared Gateway `{gatewayInfo.DisplayName}` using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`"
                : $"Connected to organization Gateway using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`";
        }

        public override string Category => Analytics.Category.VPN;
        public override string Action => AppAction.Connected;
        public override string Label { get; }
    }
}
