/*
 * Error event for a VPN authentication failure, carrying only the optional gateway info from its
 * base.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn.Events {
    public class VpnAuthenticationErrorOccuredEvent : VpnErrorOccuredEvent {
        public VpnAuthenticationErrorOccuredEvent(Option<VpnStateGatewayInfo> vpnStateGatewayInfo) : base(vpnStateGatewayInfo) {
        }
    }
}
