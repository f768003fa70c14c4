/*
 * Keeps a notifications listener running for the current client id. When the user and device id
 * changes, the id is stored and StartListening is scheduled. StartListening builds three fresh
 * randomized retry delays and then runs TryToStartListening, which fetches tokens and starts the
 * service. A failed start uses up the next delay. Once all are used, or the token fetch fails, the
 * whole cycle restarts after the timer's big delay. A Disconnected event from the service restarts
 * the cycle after one second. Logout clears the id, and every step checks for that and stops
 * early.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.ApiNotify
{
    public class ApiNotifications :
        IListen<UniqueUserAndDeviceIdChangedEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IApiNotificationsService _apiNotificationsService;
        private readonly IB2BUserApi _userApi;
        private readonly ITimer _timer;
        /// <summary>
        /// Null or empty means logged out. TryToStartListening checks it again after each await,
        /// because logout can clear it in the meantime.
        /// </summary>
        private string _clientId;
        private BlockingCollection<TimeSpan> _blockingRetryTimespans;

        public ApiNotifications(
            IApiNotificationsService apiNotificationsService,
            IB2BUserApi userApi,
            ITimer timer)
        {
            _apiNotificationsService = apiNotificationsService;
            _userApi = userApi;
            _timer = timer;
            apiNotificationsService.Disconnected += delegate
            {
                _timer.ScheduleOnce(TimeSpan.FromSeconds(1), StartListening);
            };
        }

        public Task Handle(UniqueUserAndDeviceIdChangedEvent e) => SyncTask.Run(() =>
        {
            _clientId = e.UserAndUniqueDeviceId;
            _timer.ScheduleOnce(TimeSpan.FromMilliseconds(500), StartListening);
        });
        
        public async Task Handle(UserLoggedOutEvent e)
        {
            _clientId = null;
            _timer.Stop();
            await _apiNotificationsService.Stop();
        }

        private void StartListening()
        {
            if (string.IsNullOrEmpty(_clientId))
            {
                return;
            }

            var r = new Random();
            // The delays are taken in insertion order: 30 to 60 s, then 15 to 30 s, then 1 to 15
            // s, because Random.Next excludes its upper bound. The list is rebuilt on every
            // StartListening, so each new cycle gets three retries again.
            _blockingRetryTimespans = new BlockingCollection<TimeSpan>
            {
                TimeSpan.FromSeconds(r.Next(30, 61)),
                TimeSpan.FromSeconds(r.Next(15, 31)),
                TimeSpan.FromSeconds(r.Next(1, 16))
            };
            _timer.ScheduleOnce(TimeSpan.FromMilliseconds(10), TryToStartListening);
        }

        /// <summary>
        /// The inner catch retries only failures to start the service. A failed token fetch, or a
        /// start failure with no delays left, reaches the outer catch, which schedules a full
        /// restart through StartListening.
        /// </summary>
        private async void TryToStartListening()
        {
            await _apiNotificationsService.Stop();
            if (string.IsNullOrEmpty(_clientId))
            {
                return;
            }

            try
            {
                var tokens = await _userApi.GetNotificationTokens(_clientId);
                if (string.IsNullOrEmpty(_clientId))
                {
                    return;
                }

                try
                {
                    await _apiNotificationsService.StartListening(tokens, _clientId);
                }
                catch (DomainException)
                {
                    if (!_blockingRetryTimespans.TryTake(out var ts))
                    {
                        throw;
                    }

                    _timer.ScheduleOnce(ts, TryToStartListening);
                }
            }
            catch (Exception ex) when (ex is DomainException || ex is OperationCanceledException)
            {
                _timer.ScheduleWithBigDelay(StartListening);
            }
        }
    }
}
