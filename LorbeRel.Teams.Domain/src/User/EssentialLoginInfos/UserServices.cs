/*
 * Loads the list of services the user holds through the ExpiringDataRefresh base. This class
 * supplies the API call that returns an expiring list and the event raised when that list changes.
 * It loads in the low-priority pass, after the user info.
 */
using System.Collections.Generic;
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
    public class UserServices : ExpiringDataRefresh<List<UserService>>, IEssentialLoginInfo, IListen<UserLoggedOutEvent>
    {
        private readonly IB2BUserApi _userApi;

        public UserServices(IEvents events, ITimer timer, IUserSettingsAndCacheRepository userRepository, IB2BUserApi userApi)
            : base(events, timer, userRepository)
        {
            _userApi = userApi;
        }

        public bool IsHighPriority => false;

        public Task LoadFromApi(CancellationToken cancelToken)
        {
            return base.LoadFromApi(cancelToken);
        }

        public Task<bool> LoadFromRepository()
        {
            return LoadFromRepository(false);
        }

        protected override Task<Expiring<List<UserService>>> Get(CancellationToken cancellationToken)
        {
            return _userApi.GetUserServices(cancellationToken);
        }

        protected override object CreateDataChangedEvent(List<UserService> data)
        {
            // The event rejects a null list with ArgumentNullException, so the loaded list must
            // not be null.
            return new UserServicesChangedEvent(data);
        }
    }
}
