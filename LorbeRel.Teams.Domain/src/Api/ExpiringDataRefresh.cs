/*
 * Keeps one expiring piece of data fresh. A subclass loads it from the user repository or through
 * its own Get, and each load publishes a data-changed event and schedules Refresh on the timer for
 * when the data expires. Both load methods set the shared _canRefresh flag. Logout clears that
 * flag and stops the timer, so a callback that fires later does nothing. An ExpireDataCmd forces a
 * refresh after 10 ms.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.Api
{
    public class ExpireDataCmd<T> { }

    public abstract class ExpiringDataRefresh<T> :
        IListen<UserLoggedOutEvent>,
        IListen<ExpireDataCmd<T>> where T : new()
    {
        protected readonly IEvents Events;
        private readonly ITimer _timer;
        private readonly IUserSettingsAndCacheRepository _userRepository;
        /// <summary>
        /// Set by both load methods and cleared on logout. Refresh checks it, so a timer callback
        /// that fires after logout returns without fetching.
        /// </summary>
        private bool _canRefresh;

        protected abstract Task<Expiring<T>> Get(CancellationToken cancellationToken);
        protected abstract object CreateDataChangedEvent(T data);

        protected ExpiringDataRefresh(
            IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository)
        {
            Events = events;
            _timer = timer;
            _userRepository = userRepository;
        }

        public virtual Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() =>
        {
            _canRefresh = false;
            _timer.Stop();
        });

        public Task Handle(ExpireDataCmd<T> e) => SyncTask.Run(() =>
            ScheduleRefresh(TimeSpan.FromMilliseconds(10)));

        /// <summary>
        /// Returns false when nothing is cached, so the caller knows it must fetch from the API.
        /// Otherwise it publishes the cached data and schedules a refresh. The delay is 300 ms if
        /// the data is past expiry, has no expiry or forceRefresh is set; otherwise it is the time
        /// left until expiry.
        /// </summary>
        protected async Task<bool> LoadFromRepository(bool forceRefresh = false)
        {
            _canRefresh = true;
            var item = await _userRepository.Get<Expiring<T>>();
            if (!item.HasValue)
            {
                return false;
            }

            var timeout = IsExpired(item.Value.ExpiresAt, forceRefresh)
                ? TimeSpan.FromMilliseconds(300) // Let refresh start in the background
                : TimeTillExpires(item.Value.ExpiresAt.Value);
            ScheduleRefresh(timeout);
            await Events.Publish(CreateDataChangedEvent(item.Value.Data));
            return true;
        }

        protected async Task LoadFromApi(CancellationToken cancellationToken)
        {
            _canRefresh = true;
            var result = await Get(cancellationToken);
            // The result is stored before it is published, so a later LoadFromRepository returns
            // the same data this call announced.
            await _userRepository.UpdateSingle(result.ToOption());
            await Events.Publish(CreateDataChangedEvent(result.Data));

            if (result.ExpiresAt.HasValue)
            {
                ScheduleRefresh(TimeTillExpires(result.ExpiresAt.Value));
            }
            else
            {
                ScheduleDefaultRefresh();
            }
        }

        private void ScheduleRefresh(TimeSpan delay)
        {
            _timer.ScheduleOnce(delay, Refresh);
        }

        private void ScheduleDefaultRefresh()
        {
            _timer.ScheduleWithBigDelay(Refresh);
        }

        /// <summary>
        /// This is async void because the timer invokes it as a plain callback, so no caller awaits
        /// it. A cancellation retries after 3 seconds. A DomainException falls back to the timer's
        /// big delay.
        /// </summary>
        private async void Refresh()
        {
            if (!_canRefresh)
            {
                return;
            }

            try
            {
                await LoadFromApi(default(CancellationToken));
            }
            catch (OperationCanceledException)
            {
                ScheduleRefresh(TimeSpan.FromSeconds(3));
            }
            catch (DomainException)
            {
                ScheduleDefaultRefresh();
            }
        }

        /// <summary>
        /// The delay is never below 10 ms. An expiry one minute in the past gives -60 s here, which
        /// becomes 10 ms, so the refresh runs almost at once instead of using a negative delay.
        /// </summary>
        private static TimeSpan TimeTillExpires(DateTime when)
        {
            var result = when.ToUniversalTime() - DateTime.UtcNow;
            return result.TotalMilliseconds <= 10 ? TimeSpan.FromMilliseconds(10) : result;
        }

        private static bool IsExpired(DateTime? dateTime, bool forceRefresh) =>
            forceRefresh || !dateTime.HasValue || dateTime.Value.ToUniversalTime() <= DateTime.UtcNow;
    }
}
