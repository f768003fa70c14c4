/*
 * Event for a disconnect not started through the Disconnect path, under the VPN category with its
 * own UnknownDisconnect action.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class VpnUnknownDisconnect : AnalyticEventBase
    {
        public VpnUnknownDisconnect(VpnStateGatewayInfo gatewayInfo)
        {
            // The label prefix is "Unknown disconnect", so reports can tell it apart from
            // VpnDisconnect. Only a Shared gateway includes DisplayName.
            Label = gatewayInfo.Type == GatewayType.Shared
                ? $"Unknown disconnect from shared Gateway `{gatewayInfo.DisplayName}` using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`"
                : $"Unknown disconnect from organization Gateway using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`";
        }

        public override string Category => Analytics.Category.VPN;
        public override string Action => AppAction.UnknownDisconnect;
        public override string Label { get; }
    }
}
