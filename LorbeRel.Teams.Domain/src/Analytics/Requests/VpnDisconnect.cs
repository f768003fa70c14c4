/*
 * Disconnect event under the VPN category, labelled from VpnStateGatewayInfo the same way as the
 * connect events.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class VpnDisconnect : AnalyticEventBase
    {
        public VpnDisconnect(VpnStateGatewayInfo gatewayInfo)
        {
            // An if/else is used here where the other VPN events use a conditional expression, but
            // the result is the same. Shared shows DisplayName and any other type omits it.
            if (gatewayInfo.Type == GatewayType.Shared)
                Label = $"Disconnect from shared Gateway `{gatewayInfo.DisplayName}` using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`";
            else
                Label = $"Disconnect from organization Gateway using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`";
        }

        public override string Category => Analytics.Category.VPN;
        public override string Action => AppAction.Disconnect;
        public override string Label { get; }
    }
}
