/*
 * Fetches IP information while the user is logged in and the current connection is not active,
 * stores it in the current-user state repository and publishes it. A fetch is scheduled when the
 * user repository becomes ready and one second after any network address change. The timer retries
 * after cancellations and domain errors. When the repository becomes ready, the cached value is
 * first published as an offline event, so listeners have data before the online fetch completes.
 * Logout clears a flag that makes later scheduled runs return early.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.VpnStatus;

namespace LorbeRel.Teams.Domain.IpInsights
{
    public class IpInsights : IListen<UserRepositoryReadyEvent>, IListen<UserLoggedOutEvent>
    {
        private readonly IEvents _events;
        private readonly IB2BIpApi _ipApi;
        private readonly ITimer _timer;
        private readonly ICurrentUserStateRepository _currentUserStateRepository;
        private readonly ICurrentConnection _currentConnection;
        private bool _isUserLoggedIn;

        public IpInsights(IEvents events, 
            IB2BIpApi ipApi, 
            ITimer timer, 
            ICurrentUserStateRepository currentUserStateRepository, 
            INetworkChangeHandler networkChangeHandler, 
            ICurrentConnection currentConnection)
        {
            _events = events;
            _ipApi = ipApi;
            _timer = timer;
            _currentUserStateRepository = currentUserStateRepository;
            _currentConnection = currentConnection;
            // Address changes schedule a fetch even while logged out, and GetIpInsight then checks
            // the login flag and returns.
            networkChangeHandler.NetworkAddressChanged += (sender, args) => _timer.ScheduleOnce(TimeSpan.FromSeconds(1), GetIpInsight);
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            _isUserLoggedIn = true;
            var ipInsight = await _currentUserStateRepository.Get<IpInsight>();

            if (ipInsight.HasValue)
            {
                _events.PublishAndForget(new IpInsightsChangedOfflineEvent(ipInsight.Value));
            }

            _timer.ScheduleOnce(TimeSpan.FromMilliseconds(10), GetIpInsight);
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                _isUserLoggedIn = false;
            });
        }
        
        private async void GetIpInsight()
        {
            if (_currentConnection.IsActive || !_isUserLoggedIn)
                return;

            try
            {
                var ipInsight = await _ipApi.GetIpInsight();

                // A protected result is neither stored nor published, and no retry is scheduled
                // from here.
                if (ipInsight.IsProtected)
                    return;
                
                await _currentUserStateRepository.UpdateSingle(ipInsight.ToOption());
                _events.PublishAndForget(new IpInsightsChangedOnlineEvent(ipInsight));
                    
                _timer.Stop();
            }
            catch (OperationCanceledException)
            {
                // A cancellation retries after one second, while a domain error waits for the
                // timer's longer delay.
                _timer.ScheduleOnce(TimeSpan.FromSeconds(1), GetIpInsight);
            }
            catch (DomainException)
            {
                _timer.ScheduleWithBigDelay(GetIpInsight);
            }
        }
    }
}
