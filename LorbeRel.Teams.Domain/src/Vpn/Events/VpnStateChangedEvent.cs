/*
 * Reports a new VPN state, optional gateway info and whether the current OS user caused it;
 * CurrentConnection and VpnStateNotifications both handle it.
 */
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn.Events {
	public class VpnStateChangedEvent {
		public VpnStateChangedEvent(VpnState vpnState, Option<VpnStateGatewayInfo> vpnStateGatewayInfo, bool isFromCurrentOsUser) {
			State = vpnState;
			VpnStateGatewayInfo = vpnStateGatewayInfo;
			IsFromCurrentOsUser = isFromCurrentOsUser;
		}

		public VpnState State { get; }
		public Option<VpnStateGatewayInfo> VpnStateGatewayInfo { get; }
		public bool IsFromCurrentOsUser { get; }
	}
}
