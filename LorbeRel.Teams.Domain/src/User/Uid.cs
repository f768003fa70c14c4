/*
 * Keeps one device id in the current-user state repository and publishes it as events. Init
 * publishes the device id alone. Each user-info change publishes the user identifier's hash code
 * joined to the device id. Both paths share GetUniqueDeviceId, so they report the same Guid once
 * one is stored.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.User.Models;

namespace LorbeRel.Teams.Domain.User {
	public class Uid : IInitAsync, IListen<UserInfoChangedEvent> {
		private readonly IEvents _events;
		private readonly ICurrentUserStateRepository _currentUserStateRepository;

		public Uid(IEvents events, ICurrentUserStateRepository currentUserStateRepository) {
			_events = events;
			_currentUserStateRepository = currentUserStateRepository;
		}

		public async Task Handle(UserInfoChangedEvent e) {
			await _events.Publish(new UniqueUserAndDeviceIdChangedEvent(await GetUniqueUserAndDeviceId(e.UserInfo.Identifier.GetHashCode())));
		}

		public async Task Init() {
			await _events.Publish(new UniqueDeviceIdInitializedEvent((await GetUniqueDeviceId()).ToString()));
		}

		private async Task<string> GetUniqueUserAndDeviceId(int userHash) {
			// A user hash of 42 gives "42-" followed by the Guid's text.
			return $"{userHash}-{await GetUniqueDeviceId()}";
		}

		private async Task<Guid> GetUniqueDeviceId() {
			var deviceInfo = await _currentUserStateRepository.Get<DeviceInfo>();
			if (deviceInfo.HasValue) {
				return deviceInfo.Value.DeviceId;
			}

			// With no stored DeviceInfo, a new Guid is made and saved, so later calls read it back
			// instead of generating another.
			deviceInfo = new DeviceInfo {
				DeviceId = Guid.NewGuid()
			};
			await _currentUserStateRepository.UpdateSingle(deviceInfo);
			return deviceInfo.Value.DeviceId;
		}
	}
}
