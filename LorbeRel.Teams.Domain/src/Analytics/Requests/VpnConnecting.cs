/*
 * Connecting event under the VPN category, labelled from VpnStateGatewayInfo's type, display name
 * and protocol.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class VpnConnecting : AnalyticEventBase
    {
        public VpnConnecting(VpnStateGatewayInfo gatewayInfo)
        {
            // A Shared gateway shows DisplayName in backticks, and other types read "organization
            // Gateway". gatewayInfo is dereferenced, so it must not be null.
            Label = gatewayInfo.Type == GatewayType.Shared
                ? $"Connecting to shared Gateway `{gatewayInfo.DisplayName}` using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`"
                : $"Connecting to organization Gateway using `{gatewayInfo.VpnProtocol.ToAnalyticsString()}`";
        }

        public override string Category => Analytics.Category.VPN;
        public override string Action => AppAction.Connecting;
        public override string Label { get; }
    }
}
