/*
 * Base for VPN error events, holding optional gateway info; the protected constructor stores the
 * Option as given, so it may be empty.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn.Events {
	public abstract class VpnErrorOccuredEvent {
		protected VpnErrorOccuredEvent(Option<VpnStateGatewayInfo> vpnStateGatewayInfo) {
			VpnStateGatewayInfo = vpnStateGatewayInfo;
		}

		public Option<VpnStateGatewayInfo> VpnStateGatewayInfo { get; }
	}
}
