/*
 * Turns VPN state changes into VpnStateNotifyEvent publications, comparing each state with the
 * previous one and treating the start as Disconnected. A Connecting state is announced only if it
 * lasts 5 s after Disconnected or 10 s after Connected. A one-shot timer handles this and is
 * stopped on every real transition. Connected is announced after a connect that started from
 * Disconnected or whose Connecting was announced. A drop from Connected to Disconnected is always
 * announced.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.VpnStatus {
	public class VpnStateNotifications : IListen<VpnStateChangedEvent> {
		private readonly IEvents _events;
		private readonly ITimer _timer;

		private VpnStateChangedEvent _lastVpnStateChangedEvent;
		private bool _shouldNotifyNextConnected;

		public VpnStateNotifications(IEvents events, ITimer timer) {
			_events = events;
			_timer = timer;
		}

		public async Task Handle(VpnStateChangedEvent e) {
			var fromState = _lastVpnStateChangedEvent?.State ?? VpnState.Disconnected;
			await HandleTransition(fromState, e.State, e);
			// Stored after the transition, so HandleTransition still reads the previous event from
			// this field.
			_lastVpnStateChangedEvent = e;
		}

		private async Task HandleTransition(VpnState fromState, VpnState toState, VpnStateChangedEvent e) {
			// Repeated states are ignored and leave any pending timer running.
			if (fromState == toState) return;

			// A real transition cancels any pending Connecting announcement.
			_timer.Stop();

			switch (fromState) {
				case VpnState.Disconnected when toState == VpnState.Connecting:
					_shouldNotifyNextConnected = true;
					_timer.ScheduleOnce(TimeSpan.FromSeconds(5), PublishConnecting);
					break;
				case VpnState.Connected when toState == VpnState.Connecting:
					_timer.ScheduleOnce(TimeSpan.FromSeconds(10), PublishConnecting);
					break;
				case VpnState.Connected when toState == VpnState.Disconnected:
					if (!e.VpnStateGatewayInfo.HasValue) {
						// A disconnect with no gateway info reuses the previous event's info, so
						// the notification still names the gateway that dropped.
						e = new VpnStateChangedEvent(e.State, _lastVpnStateChangedEvent.VpnStateGatewayInfo, e.IsFromCurrentOsUser);
					}

					await _events.Publish(new VpnStateNotifyEvent(e));
					break;
				case VpnState.Connecting when toState == VpnState.Disconnected:
					_shouldNotifyNextConnected = false;
					break;
				case VpnState.Connecting when toState == VpnState.Connected:
					if (_shouldNotifyNextConnected) {
						_shouldNotifyNextConnected = false;
						await _events.Publish(new VpnStateNotifyEvent(e));
					}

					break;
				case VpnState.Disconnected when toState == VpnState.Connected:
					break;
				default:
					// Any other pair, such as a VpnState value not named above, throws.
					throw new ArgumentOutOfRangeException($"{nameof(VpnStateNotifications)} got unknown VpnState transition: from {fromState} to {toState}");
			}
		}

		private void PublishConnecting() {
			// Runs when the timer fires. It announces only if the latest state is still
			// Connecting, and it arms the flag so the following Connected is announced too.
			if (_lastVpnStateChangedEvent.State != VpnState.Connecting) return;

			_shouldNotifyNextConnected = true;
			_events.PublishAndForget(new VpnStateNotifyEvent(_lastVpnStateChangedEvent));
		}
	}

	/// <summary>
	/// Wraps the state change to be announced, unchanged apart from the gateway info filled in on a
	/// disconnect.
	/// </summary>
	public class VpnStateNotifyEvent {
		public VpnStateNotifyEvent(VpnStateChangedEvent vpnStateChangedEvent) {
			VpnStateChangedEvent = vpnStateChangedEvent;
		}

		public VpnStateChangedEvent VpnStateChangedEvent { get; }
	}
}
