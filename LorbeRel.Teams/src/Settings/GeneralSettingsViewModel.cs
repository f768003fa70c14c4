/*
 * Backs the general settings screen: it shows the app version and update state, and lets the user
 * switch auto start, data sharing, threat blocking, the kill switch and VPN notifications, and
 * pick a language. Toggle methods send the negated current value to the settings or auto-start
 * service and do not set the bound property themselves. Instead, the property changes when the
 * matching changed event arrives through a Handle method. When a save fails, a change notification
 * makes the view re-read the unchanged value, so the control moves back. Languages and
 * SelectedLanguage stay unset until Init loads them from the culture service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.AutoStart;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Localization;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Settings;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using LorbeRel.Teams.Domain.Updates;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.VpnStatus;
using LorbeRel.Teams.General;
using LorbeRel.Teams.Resources;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Settings
{
    public class GeneralSettingsViewModel : SettingsScreen,
        IInitAsync,
        IListen<IsShareDataEnabledChangedEvent>,
        IListen<UserLoggedOutEvent>,
        IListen<NewUpdateAvailableEvent>,
        IListen<UserRemoteSettingsChangedEvent>,
        IListen<IsKillSwitchEnabledChangedEvent>,
        IListen<ThreatBlockSettingChangedEvent>,
        IListen<AreVpnNotificationsEnabledChangedEvent>
    {
        private readonly IAutoStart _autoStart;
        private readonly IDialogs _dialogs;
        private readonly IGeneralSettings _generalSettings;
        private readonly IUpdates _updates;
        private readonly ICurrentConnection _currentConnection;
        private readonly ICulture _culture;
        private readonly IUiThread _uiThread;

        /// <summary>
        /// Holds the most recent update notice. It stays null until one arrives, which keeps
        /// IsUpdateAvailable false, and ShowUpdateDialog publishes this same event again.
        /// </summary>
        private NewUpdateAvailableEvent _lastNewUpdateAvailableEvent;
        private string _updateState;
        private bool _isShareDataEnabled;
        private bool _isThreatBlockEditable;

        public GeneralSettingsViewModel(
            IEvents events,
            IAutoStart autoStart,
            IDialogs dialogs,
            IGeneralSettings generalSettings,
            IUpdates updates,
            ILog log,
            ICurrentConnection currentConnection,
            ICulture culture,
            IUiThread uiThread)
            : base(events, log)
        {
            DisplayName = Texts.GeneralSettingsTitle;
            _autoStart = autoStart;
            _dialogs = dialogs;
            _generalSettings = generalSettings;
            _updates = updates;
            _currentConnection = currentConnection;
            _culture = culture;
            _uiThread = uiThread;
            Version version = EntryAssemblyInfo.Version;
            CurrentVersion = string.Format(Texts.AppCurrentVersion, $"{version?.Major}.{version?.Minor}.{version?.Build}");
            // Starts as up to date, and only a NewUpdateAvailableEvent replaces this text.
            UpdateState = Texts.AppUpToDate;
        }

        public string UpdateState
        {
            get => _updateState;
            private set => Set(ref _updateState, value);
        }

        /// <summary>
        /// Computed from the stored event, so it raises no change notification of its own; the
        /// update handler raises one after storing the event.
        /// </summary>
        public bool IsUpdateAvailable => _lastNewUpdateAvailableEvent != null;

        public string CurrentVersion { get; }

        /// <summary>
        /// Not cached: each read queries the auto-start service, so ToggleOsAutoStart ends by
        /// raising a change notification that makes the view read it again.
        /// </summary>
        public bool IsOsAutoStartEnabled
        {
            get
            {
                try
                {
                    return _autoStart.IsAutoStartEnabled();
                }
                catch (DomainException e)
                {
                    // An access failure shows an error and reports auto start as off instead of
                    // throwing into the binding.
                    _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorAccessingAutoStart, null, e);
                    return false;
                }
            }
        }

        public bool IsShareDataEnabled
        {
            get => _isShareDataEnabled;
            private set => Set(ref _isShareDataEnabled, value);
        }

        public bool IsThreatBlockEditable
        {
            get => _isThreatBlockEditable;
            private set => Set(ref _isThreatBlockEditable, value);
        }

        public bool IsThreatBlockEnabled
        {
            get => _isThreatBlockEnabled;
            private set => Set(ref _isThreatBlockEnabled, value);
        }

        /// <summary>
        /// Backing field for IsThreatBlockEnabled.
        /// </summary>
        public bool _isThreatBlockEnabled;
        private bool _isAutoUpdateEnabled;

        public bool IsAutoUpdateEnabled
        {
            get => _isAutoUpdateEnabled;
            private set => Set(ref _isAutoUpdateEnabled, value);
        }
        
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }

        private bool _isKillSwitchEnabled;

        public bool IsKillSwitchEnabled
        {
            get => _isKillSwitchEnabled;
            private set => Set(ref _isKillSwitchEnabled, value);
        }

        private bool _areVpnNotificationsEnabled;

        public bool AreVpnNotificationsEnabled
        {
            get => _areVpnNotificationsEnabled;
            private set => Set(ref _areVpnNotificationsEnabled, value);
        }

        private List<CultureInfo> _languages;
        public List<CultureInfo> Languages => _languages;

        private CultureInfo _selectedLanguage;

        public CultureInfo SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                var oldValue = _selectedLanguage;
                // Set returns true only when the language actually differs, so choosing the
                // current language again shows no dialog.
                if (Set(ref _selectedLanguage, value))
                {
                    _uiThread.ScheduleInEventQueue(() =>
                    {
                        // Restart applies the chosen culture. Do later puts the previous language
                        // back through Set, which notifies the view so the selector shows the old
                        // language again.
                        _dialogs.Show(
                            new GeneralDialogViewModel(
                                () => Texts.LanguageChangedDialogTitle,
                                new object[] { value.EnglishName },
                                () => Texts.LanguageChangedDialogDescription,
                                primaryButtonText: () => Texts.ButtonRestart,
                                secondaryButtonText: () => Texts.ButtonDoLater,
                                primaryButtonAction: () => _culture.ApplyCulture(value),
                                secondaryButtonAction: () => SyncTask.Run(
                                    () => Set(ref _selectedLanguage, oldValue)),
                                isCloseButtonHidden: true));
                    });
                }
            }
        }

        public async Task Init()
        {
            // Fills the backing fields directly, which raises no change notifications and skips
            // the restart dialog in the SelectedLanguage setter.
            _languages = _culture.GetAvailableCultures();
            _selectedLanguage = await _culture.GetCurrentCulture();
        }

        public async void CheckForUpdate()
        {
            // IsBusy keeps a second check from starting while one is still running.
            if (IsBusy)
            {
                return;
            }

            Log.UiAction(UiIntent.MenuUpdateCheck, "CheckForUpdate");
            IsBusy = true;

            try
            {
                try
                {
                    await _updates.CheckForUpdate();
                }
                finally
                {
                    // Cleared in the inner finally, so the busy state ends before any error dialog
                    // is shown.
                    IsBusy = false;
                }
            }
            catch (DomainException e)
            {
                _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUpdateCheckFailedTitle, null, e);
            }
        }

        public void ShowUpdateDialog()
        {
            // Publishes the stored update event again to its listeners; before any update event
            // has arrived, the stored value is null.
            Events.PublishAndForget(_lastNewUpdateAvailableEvent);
        }

        public async void ToggleOsAutoStart()
        {
            try
            {
                // Logs the current state, and the branch below reads the property again, which
                // queries the service a second time.
                Log.UiAction(new LaunchAppOnLoginSettingChanged(IsOsAutoStartEnabled));

                if (IsOsAutoStartEnabled)
                {
                    await _autoStart.DisableAutoStart();
                }
                else
                {
                    await _autoStart.EnableAutoStart();
                }
            }
            catch (DomainException e)
            {
                _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorAccessingAutoStart, null, e);
            }
            finally
            {
                // Runs after both success and failure, so the view re-reads the real auto-start
                // state.
                NotifyOfPropertyChange(() => IsOsAutoStartEnabled);
            }
        }

        public async void ToggleShareData()
        {
            Log.UiAction(UiIntent.Setting, $"ShareData: {!IsShareDataEnabled}");
            try
            {
                // The property is not set here; it changes when IsShareDataEnabledChangedEvent
                // arrives.
                await _generalSettings.SetIsShareDataEnabled(!IsShareDataEnabled);
            }
            catch (DomainException)
            {
                // No dialog is shown here; re-notifying makes the view re-read the unchanged
                // value, so the toggle moves back.
                NotifyOfPropertyChange(() => IsShareDataEnabled);
            }
        }

        public async void ToggleThreatBlock()
        {
            Log.UiAction(UiIntent.Setting, $"ThreatBlock: {!IsThreatBlockEnabled}");

            // With an active connection, a dialog asks the user to confirm before saving. Cancel
            // only re-notifies, which moves the toggle back to the stored value.
            if (_currentConnection.IsActive)
            {
                _dialogs.Show(
                    new GeneralDialogViewModel(
                        () => Texts.ReconnectNeededTitle,
                        description: () => Texts.ReconnectNeededDescription,
                        primaryButtonText: () => Texts.ButtonOk,
                        secondaryButtonText: () => Texts.ButtonCancel,
                        primaryButtonAction: SaveThreatBlock,
                        secondaryButtonAction: () => SyncTask.Run(() => NotifyOfPropertyChange(() => IsThreatBlockEnabled)),
                        isCloseButtonHidden: true));
            }
            else
            {
                // Without an active connection, the setting is saved at once.
                await SaveThreatBlock();
            }

            // A failed save shows an error and moves the toggle back to the stored value.
            async Task SaveThreatBlock()
            {
                try
                {
                    await _generalSettings.SetIsThreatBlockEnabled(!IsThreatBlockEnabled);
                }
                catch (DomainException e)
                {
                    _dialogs.ShowErrorDefaultDescription(() => "Setting not saved", null, e);
                    NotifyOfPropertyChange(() => IsThreatBlockEnabled);
                }
            }
        }

        public async void ToggleKillSwitch()
        {
            Log.UiAction(UiIntent.Setting, $"KillSwitch: {!IsKillSwitchEnabled}");
            try
            {
                // As with the other toggles, the shown value changes only when
                // IsKillSwitchEnabledChangedEvent arrives.
                await _generalSettings.SetIsKillSwitchEnabled(!IsKillSwitchEnabled);
            }
            catch (DomainException e)
            {
                _dialogs.ShowErrorDefaultDescription(() => "Setting not saved", null, e);
            }
            finally
            {
                // Notifies after both outcomes; after a failure, this snaps the toggle back to the
                // stored value.
                NotifyOfPropertyChange(() => IsKillSwitchEnabled);
            }
        }

        public async void ToggleVpnNotifications()
        {
            Log.UiAction(UiIntent.Setting, $"VpnNotifications: {!AreVpnNotificationsEnabled}");
            try
            {
                // The shown value changes only when AreVpnNotificationsEnabledChangedEvent
                // arrives.
                await _generalSettings.SetAreVpnNotificationsEnabled(!AreVpnNotificationsEnabled);
            }
            catch (DomainException e)
            {
                _dialogs.ShowErrorDefaultDescription(() => "Setting not saved", null, e);
            }
            finally
            {
                // Notifies after both outcomes, so a failed save moves the toggle back.
                NotifyOfPropertyChange(() => AreVpnNotificationsEnabled);
            }
        }

        /// <summary>
        /// Each settings handler only copies the event's value into the bound property, whose Set
        /// raises the change notification.
        /// </summary>
        public Task Handle(IsShareDataEnabledChangedEvent e) => SyncTask.Run(() =>
        {
            IsShareDataEnabled = e.NewValue;
        });

        public Task Handle(IsKillSwitchEnabledChangedEvent e) => SyncTask.Run(() =>
        {
            IsKillSwitchEnabled = e.NewValue;
        });

        public Task Handle(AreVpnNotificationsEnabledChangedEvent e) => SyncTask.Run(() =>
        {
            AreVpnNotificationsEnabled = e.NewValue;
        });

        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() =>
        {
            // After logout, data sharing is shown as on.
            IsShareDataEnabled = true;
        });

        public Task Handle(NewUpdateAvailableEvent e) => SyncTask.Run(() =>
        {
            UpdateState = string.Format(Texts.NewAppVersionAvailable, e.UpdateInfo.Title);
            // The event is stored before notifying, so IsUpdateAvailable reads true when the view
            // re-reads it.
            _lastNewUpdateAvailableEvent = e;
            NotifyOfPropertyChange(() => IsUpdateAvailable);
        });

        public Task Handle(UserRemoteSettingsChangedEvent e) => SyncTask.Run(() =>
        {
            // Auto update state comes only from remote settings; this screen has no toggle for it.
            IsAutoUpdateEnabled = e.UserRemoteSettings.AutoUpdatesEnabled;
        });

        protected override void OnActivate()
        {
            base.OnActivate();
            // Logged each time the screen is activated.
            Log.UiAction(new OpenGeneralPreferences());
        }

        public Task Handle(ThreatBlockSettingChangedEvent e) => SyncTask.Run(() =>
        {
            IsThreatBlockEnabled = e.NewValue;
            // A forced setting is still shown but locked: IsForced true makes the toggle
            // read-only.
            IsThreatBlockEditable = !e.IsForced;
        });
    }
}
