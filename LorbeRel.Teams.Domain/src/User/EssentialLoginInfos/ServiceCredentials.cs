/*
 * Keeps the user's service credentials in step across the remote user API, the current-user state
 * store and the event bus. LoadFromApi fetches the credentials, stores them and announces them.
 * LoadFromRepository replays a stored copy and reports whether one existed. On logout the stored
 * copy is deleted and an empty Option is announced so that listeners drop theirs.
 */
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.User.EssentialLoginInfos
{
    public class ServiceCredentials : IEssentialLoginInfo, IListen<UserLoggedOutEvent>
    {
        private readonly IEvents _events;
        private readonly IB2BUserApi _userApi;
        private readonly ICurrentUserStateRepository _currentStateRepository;

        public ServiceCredentials(IEvents events, IB2BUserApi userApi, ICurrentUserStateRepository currentStateRepository)
        {
            _events = events;
            _userApi = userApi;
            _currentStateRepository = currentStateRepository;
        }

        /// <summary>
        /// Low priority, so User loads it only after every high-priority info has loaded.
        /// </summary>
        public bool IsHighPriority => false;

        public async Task LoadFromApi(CancellationToken cancelToken)
        {
            var serviceCredentials = await _userApi.GetServicesCredentials(cancelToken);
            await _currentStateRepository.UpdateSingle(serviceCredentials.ToOption());
            _events.PublishAndForget(new ServiceCredentialsChangedEvent(serviceCredentials));
        }

        public async Task<bool> LoadFromRepository()
        {
            var serviceCredentials = await _currentStateRepository.Get<Api.Models.ServiceCredentials>();
            // A missing stored value returns false, which makes TryLoginFromStorage treat the user
            // as logged out.
            if (!serviceCredentials.HasValue)
            {
                return false;
            }

            _events.PublishAndForget(new ServiceCredentialsChangedEvent(serviceCredentials.Value));
            return true;
        }

        public async Task Handle(UserLoggedOutEvent a)
        {
            await _currentStateRepository.DeleteSingle<Api.Models.ServiceCredentials>();
            _events.PublishAndForget(new ServiceCredentialsChangedEvent(Option<Api.Models.ServiceCredentials>.None));
        }
    }
}
