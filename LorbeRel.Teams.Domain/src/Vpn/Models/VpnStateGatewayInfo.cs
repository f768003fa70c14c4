/*
 * Describes the gateway behind a VPN state: gateway id, connect attempt id, optional host name,
 * display name, type and protocol. Equals and GetHashCode use all six fields.
 * IsSameConnectionAttempt returns false for null and otherwise checks only host, protocol and
 * attempt id. So two states from one attempt match even when display name, gateway id or type
 * differ.
 */
using System;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Vpn.Models {
	public class VpnStateGatewayInfo {
		public VpnStateGatewayInfo(Option<string> hostName, string displayName, int gatewayId, GatewayType type, VpnTechnology vpnTechnology, int connectAttemptId) {
			HostName = hostName;
			DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
			GatewayId = gatewayId;
			ConnectAttemptId = connectAttemptId;
			Type = type;
			// The VpnTechnology argument is stored under the VpnProtocol name.
			VpnProtocol = vpnTechnology;
		}

		public int GatewayId { get; }
		public int ConnectAttemptId { get; }
		public Option<string> HostName { get; }
		public string DisplayName { get; }
		public GatewayType Type { get; }
		public VpnTechnology VpnProtocol { get; }

		public override string ToString() {
			// Attempt id comes before gateway id: attempt 3 on gateway 7 gives "(3:7:" and then
			// the host option's text.
			return $"{DisplayName} [{Type}|{VpnProtocol}] ({ConnectAttemptId}:{GatewayId}:{HostName})";
		}

		public bool IsSameConnectionAttempt(VpnStateGatewayInfo other) {
			return other != null && other.HostName.Equals(HostName) && other.VpnProtocol == VpnProtocol &&
			       other.ConnectAttemptId == ConnectAttemptId;
		}

		public override bool Equals(object obj) {
			if (!(obj is VpnStateGatewayInfo o)) return false;

			return o.HostName.Equals(HostName) && o.DisplayName == DisplayName && o.GatewayId == GatewayId && o.ConnectAttemptId == ConnectAttemptId &&
			       o.Type == Type && o.VpnProtocol == VpnProtocol;
		}

		public override int GetHashCode() {
			return HostName.GetHashCode() ^ DisplayName.GetHashCode() ^ GatewayId.GetHashCode() ^ ConnectAttemptId.GetHashCode() ^ Type.GetHashCode() ^
			       VpnProtocol.GetHashCode();
		}
	}
}
