/*
 * The state while a connection to a gateway is being set up. It counts as active, keeps the
 * gateway's display name and lets the user cancel by disconnecting. The UI action is logged before
 * the disconnect is awaited.
 */
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Vpn;

namespace LorbeRel.Teams.Main.VpnStates
{
    public class ConnectingVpnState : VpnState
    {
        private readonly IVpn _vpn;
        private readonly ILog _log;

        public ConnectingVpnState(IVpn vpn, ILog log, int gatewayId, string gatewayDisplayName) : base(gatewayId)
        {
            _vpn = vpn;
            _log = log;
            GatewayDisplayName = gatewayDisplayName;
        }

        public string GatewayDisplayName { get; }

        public async void Disconnect()
        {
            _log.UiAction(UiIntent.Disconnect, nameof(ConnectingVpnState));
            await _vpn.Disconnect();
        }
        
        public override bool IsActive => true;
    }
}
