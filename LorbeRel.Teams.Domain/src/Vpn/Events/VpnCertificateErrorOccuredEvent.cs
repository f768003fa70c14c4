/*
 * Error event for a VPN certificate failure, carrying only the optional gateway info from its
 * base.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn.Events {
    public class VpnCertificateErrorOccuredEvent : VpnErrorOccuredEvent {
        public VpnCertificateErrorOccuredEvent(Option<VpnStateGatewayInfo> vpnStateGatewayInfo) : base(vpnStateGatewayInfo) {
        }
    }
}
