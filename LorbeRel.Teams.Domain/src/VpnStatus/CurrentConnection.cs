/*
 * Tracks the active VPN connection from state-change events and looks up its gateway in the latest
 * gateway dictionary. Each handler only replaces fields and runs synchronously. Until a
 * GatewaysChangedEvent arrives, lookups use an empty dictionary.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.VpnStatus {
	public class CurrentConnection : ICurrentConnection, IListen<VpnStateChangedEvent>, IListen<GatewaysChangedEvent> {
		private GatewaysDictionary _gatewaysDictionary = new GatewaysDictionary();
		public bool IsActiveByCurrentOsUser { get; private set; }
		public bool IsActive => ActiveInfo != null;
		public VpnStateGatewayInfo ActiveInfo { get; private set; }

		public Option<Gateway> ActiveGateway => _gatewaysDictionary.GetById(ActiveInfo?.GatewayId);

		public Task Handle(GatewaysChangedEvent e) {
			return SyncTask.Run(() => { _gatewaysDictionary = e.GatewaysDictionary; });
		}

		public Task Handle(VpnStateChangedEvent e) {
			return SyncTask.Run(() => {
				// Disconnected or missing gateway info clears the connection. Any other state with
				// gateway info counts as active, Connecting included.
				ActiveInfo = e.State == VpnState.Disconnected || !e.VpnStateGatewayInfo.HasValue ? null : e.VpnStateGatewayInfo.Value;
				// True only while active, so it resets whenever ActiveInfo is cleared.
				IsActiveByCurrentOsUser = IsActive && e.IsFromCurrentOsUser;
			});
		}
	}
}
