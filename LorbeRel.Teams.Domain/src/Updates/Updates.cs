/*
 * Checks for, announces and installs app updates. On startup, Init installs an update recorded by
 * the running app version, or discards a record left by another version. When auto-updates are
 * enabled in the user's remote settings, login starts periodic checks. Each new update found is
 * saved to the current-user state repository and published, and the force flag makes every check
 * republish. Logout resets both flags and stops the timer.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;

namespace LorbeRel.Teams.Domain.Updates
{
    public class Updates : IUpdates, IInitAsync, IListen<UserRemoteSettingsChangedEvent>, IListen<UserLoggedInEvent>, IListen<UserLoggedOutEvent>
    {
        private readonly IUpdater _appUpdater;
        private readonly IPeriodicTimer _timer;
        private readonly IEvents _events;
        private readonly TimeSpan _updateCheckInterval;
        private readonly ICurrentUserStateRepository _currentUserStateRepository;
        private readonly IShutdown _shutdown;

        public Updates(IUpdater appUpdater, IPeriodicTimer timer, IEvents events, TimeSpan updateCheckInterval, 
            ICurrentUserStateRepository currentUserStateRepository, IShutdown shutdown)
        {
            _appUpdater = appUpdater;
            _timer = timer;
            _events = events;
            _updateCheckInterval = updateCheckInterval;
            _currentUserStateRepository = currentUserStateRepository;
            _shutdown = shutdown;
        }

        private bool _isAutoUpdateEnabled = false;
        private bool _isForceUpdateEnabled = false;
        private UpdateInfo _lastSentUpdateInfo = null;

        public async Task Init()
        {
            try
            {
                var updateInfoOption = await _currentUserStateRepository.Get<UpdateInfo>();
                if (!updateInfoOption.HasValue)
                    return;

                // A matching version means the app is still on the version that found the update,
                // so it installs it now. A different version means the record is stale, so it is
                // deleted.
                if (updateInfoOption.Value.AppVersionWhenGotUpdate == EntryAssemblyInfo.Version.ToString())
                {
                    await Update();
                }
                else
                {
                    await _currentUserStateRepository.DeleteSingle<UpdateInfo>();
                }
            }
            catch (UpdateFailedException)
            {
            }
        }

        public async Task Update()
        {
            // The updater receives a callback that shuts the app down with "Update installation"
            // as the source.
            await _appUpdater.Update(() => _shutdown.Shutdown("Update installation"));
        }
        
        public async Task CheckForUpdate()
        {
            var updateInfo = await _appUpdater.GetUpdate();

            if (updateInfo.HasValue)
            {
                // _lastSentUpdateInfo starts null, so the first update found counts as new. The
                // same update found again is skipped unless force update is on.
                if (!updateInfo.Value.Equals(_lastSentUpdateInfo) || _isForceUpdateEnabled)
                {
                    await _currentUserStateRepository.UpdateSingle(updateInfo);
                    _events.PublishAndForget(new NewUpdateAvailableEvent(updateInfo.Value, _isForceUpdateEnabled));
                    _lastSentUpdateInfo = updateInfo.Value;
                }
            }
        }

        /// <summary>
        /// Timer callback. A NetworkException during a periodic check is dropped without publishing
        /// anything.
        /// </summary>
        private async void SafeCheckForUpdate()
        {
            try
            {
                await CheckForUpdate();	
            }
            catch(NetworkException)
            {
            }
        }
        
        public Task Handle(UserRemoteSettingsChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Flags are only stored here. The force flag applies from the next check, but the
                // periodic timer starts or stops only on the next login.
                var newAutoUpdateValue = e.UserRemoteSettings.AutoUpdatesEnabled;
                var newForceUpdateValue = e.UserRemoteSettings.ForceAutoUpdates;
                if (_isAutoUpdateEnabled == newAutoUpdateValue && _isForceUpdateEnabled == newForceUpdateValue)
                    return;

                _isAutoUpdateEnabled = newAutoUpdateValue;
                _isForceUpdateEnabled = newForceUpdateValue;
            });
        }
        
        public Task Handle(UserLoggedInEvent e)
        {
            return SyncTask.Run(() =>
            {
                // The flag is read at login time, so the remote settings must have been handled
                // earlier for checks to be scheduled.
                if (_isAutoUpdateEnabled)
                {
                    _timer.Schedule(_updateCheckInterval, SafeCheckForUpdate);
                }
                else
                {
                    _timer.Stop();
                }
            });
        }
        
        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                _isAutoUpdateEnabled = _isForceUpdateEnabled = false;
                _timer.Stop();
            });
        }
    }
}
