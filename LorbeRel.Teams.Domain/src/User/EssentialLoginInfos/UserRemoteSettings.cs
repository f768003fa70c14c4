/*
 * Loads the user's remote settings through the ExpiringDataRefresh base, which is given the
 * events, timer and settings store. This class supplies only the API call that returns an expiring
 * value and the event to publish when the data changes. LoadFromApi and LoadFromRepository
 * re-expose the base's methods so that the class fits IEssentialLoginInfo.
 */
using System.Threading;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.User.EssentialLoginInfos
{
    public class UserRemoteSettings : ExpiringDataRefresh<Api.Models.UserRemoteSettings>, IEssentialLoginInfo, IListen<UserLoggedOutEvent>
    {
        private readonly IB2BUserApi _userApi;

        public UserRemoteSettings(IEvents events, ITimer timer, IUserSettingsAndCacheRepository userRepository, IB2BUserApi userApi)
            : base(events, timer, userRepository)
        {
            _userApi = userApi;
        }

        /// <summary>
        /// Low priority, so it loads only after UserInfo has bound the settings store to the user.
        /// </summary>
        public bool IsHighPriority => false;

        public Task LoadFromApi(CancellationToken cancelToken)
        {
            return base.LoadFromApi(cancelToken);
        }

        public Task<bool> LoadFromRepository()
        {
            return LoadFromRepository(false);
        }

        protected override Task<Expiring<Api.Models.UserRemoteSettings>> Get(CancellationToken cancellationToken)
        {
            return _userApi.GetUserRemoteSettings(cancellationToken);
        }

        protected override object CreateDataChangedEvent(Api.Models.UserRemoteSettings data)
        {
            // The event throws ArgumentNullException on null, so the data handed here must not be
            // null.
            return new UserRemoteSettingsChangedEvent(data);
        }
    }
}
