/*
 * Immutable carrier for a VPN error: its kind, an optional code, a message, the current-OS-user
 * flag and optional gateway info. Unlike the error events, no argument here is checked for null.
 */
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Vpn.Models {
	public class VpnErrorEventArgs {
		public VpnErrorEventArgs(VpnError vpnError, int? errorCode, string errorMsg, bool isFromCurrentOsUser,
			Option<VpnStateGatewayInfo> vpnStateGatewayInfo) {
			VpnError = vpnError;
			ErrorCode = errorCode;
			ErrorMsg = errorMsg;
			IsFromCurrentOsUser = isFromCurrentOsUser;
			VpnStateGatewayInfo = vpnStateGatewayInfo;
		}

		public VpnError VpnError { get; }
		public int? ErrorCode { get; }
		public string ErrorMsg { get; }
		public bool IsFromCurrentOsUser { get; }
		public Option<VpnStateGatewayInfo> VpnStateGatewayInfo { get; }
	}
}
