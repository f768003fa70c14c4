/*
 * Loads the signed-in user's profile and binds the per-user settings store to that user's
 * identifier. An API load binds the store, saves the profile in the current-user state, then
 * publishes a ready event flagged online followed by the profile. A repository load rebinds the
 * store from the stored profile and publishes the same pair, flagged offline. On logout the
 * settings store is unbound and the stored profile is deleted.
 */
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.User.EssentialLoginInfos
{
    public class UserInfo : IEssentialLoginInfo, IListen<UserLoggedOutEvent>
    {
        private readonly IEvents _events;
        private readonly IB2BUserApi _userApi;
        private readonly IUserSettingsAndCacheRepository _userRepository;
        private readonly ICurrentUserStateRepository _currentStateRepository;

        public UserInfo(IEvents events, IB2BUserApi userApi, IUserSettingsAndCacheRepository userRepository, ICurrentUserStateRepository currentStateRepository)
        {
            _events = events;
            _userApi = userApi;
            _userRepository = userRepository;
            _currentStateRepository = currentStateRepository;
        }

        /// <summary>
        /// High priority: User finishes this loader before the low-priority loaders start, and
        /// those loaders are given the same settings store.
        /// </summary>
        public bool IsHighPriority => true;

        public async Task LoadFromApi(CancellationToken cancelToken)
        {
            var userInfo = await _userApi.GetCurrentUser(cancelToken);
            // SetUser runs before the ready event is published, so listeners reacting to that
            // event find the store already bound to this user.
            await _userRepository.SetUser(userInfo.Identifier);
            await _currentStateRepository.UpdateSingle(userInfo.ToOption());
            _events.PublishAndForget(new UserRepositoryReadyEvent(true));
            _events.PublishAndForget(new UserInfoChangedEvent(userInfo));
        }

        public async Task<bool> LoadFromRepository()
        {
            var userInfo = await _currentStateRepository.Get<Api.Models.UserInfo>();
            if (!userInfo.HasValue)
            {
                return false;
            }

            await _userRepository.SetUser(userInfo.Value.Identifier);
            _events.PublishAndForget(new UserRepositoryReadyEvent(false));
            _events.PublishAndForget(new UserInfoChangedEvent(userInfo.Value));
            return true;
        }

        public async Task Handle(UserLoggedOutEvent a)
        {
            await _userRepository.SetUser(null);
            await _currentStateRepository.DeleteSingle<Api.Models.UserInfo>();
        }
    }
}
