/*
 * Immutable VPN state snapshot that compares by value: state, internal state name, current-OS-user
 * flag and gateway info must all match for Equals.
 */
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Vpn.Models {
	public class VpnStateEventArgs {
		public VpnStateEventArgs(VpnState connectionState, bool isFromCurrentOsUser, Option<VpnStateGatewayInfo> vpnStateGatewayInfo,
			string internalStateName = null) {
			ConnectionState = connectionState;
			// Without an explicit name the enum's name is used, so VpnState.Connected gives
			// "Connected".
			InternalStateName = internalStateName ?? connectionState.ToString();
			IsFromCurrentOsUser = isFromCurrentOsUser;
			VpnStateGatewayInfo = vpnStateGatewayInfo;
		}

		public VpnState ConnectionState { get; }
		public string InternalStateName { get; }
		public bool IsFromCurrentOsUser { get; }
		public Option<VpnStateGatewayInfo> VpnStateGatewayInfo { get; }

		public override bool Equals(object obj) {
			if (!(obj is VpnStateEventArgs o)) return false;

			return o.ConnectionState == ConnectionState
			       && o.InternalStateName == InternalStateName
			       && o.IsFromCurrentOsUser == IsFromCurrentOsUser
			       && o.VpnStateGatewayInfo.Equals(VpnStateGatewayInfo);
		}

		public override int GetHashCode() {
			// The OS-user flag is left out of the hash. Objects that are equal still hash equal,
			// because the flag only narrows equality.
			return ConnectionState.GetHashCode() ^ (InternalStateName ?? "").GetHashCode() ^ VpnStateGatewayInfo.GetHashCode();
		}
	}
}
