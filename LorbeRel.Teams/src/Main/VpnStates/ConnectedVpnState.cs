/*
 * View state for an established VPN connection: it passes the gateway id to the base state, keeps
 * the display name, reports itself as active, and offers Disconnect, which logs the UI action and
 * then asks the VPN service to disconnect.
 */
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Vpn;

namespace LorbeRel.Teams.Main.VpnStates
{
    public class ConnectedVpnState : VpnState
    {
        private readonly IVpn _vpn;
        private readonly ILog _log;

        public ConnectedVpnState(
            IVpn vpn,
            ILog log,
            int gatewayId,
            string gatewayDisplayName) : base(gatewayId)
        {
            _vpn = vpn;
            _log = log;
            GatewayDisplayName = gatewayDisplayName;
        }

        public string GatewayDisplayName { get; }

        public async void Disconnect()
        {
            _log.UiAction(UiIntent.Disconnect, nameof(ConnectedVpnState));
            await _vpn.Disconnect();
        }

        public override bool IsActive => true;
    }
}
