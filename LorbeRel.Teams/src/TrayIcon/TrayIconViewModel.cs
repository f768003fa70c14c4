/*
 * View model behind the tray icon and its popup menu. It turns menu actions into published
 * commands for showing the app and opening settings. Quitting happens directly, or, while a
 * connection is active, only after a confirmation dialog whose close action shows the app again.
 * Event handlers record whether an update was announced and whether a user is signed in, and the
 * sign-in state drives CanShowSettings. The shutdown event is forwarded straight to IShutdown, and
 * the created view is cached, so later GetView calls return the same instance.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DalnoTro.Utils;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Domain.Updates;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.VpnStatus;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Resources;
using LorbeRel.Teams.Shell;

namespace LorbeRel.Teams.TrayIcon
{
    public class TrayIconViewModel : B2BScreen,
        IListen<NewUpdateAvailableEvent>,
        IListen<UserLoggedInEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IDialogs _dialogs;
        private readonly IShutdown _shutdown;
        private readonly ICurrentConnection _currentConnection;

        /// <summary>
        /// Handlers attach directly to IShutdown's event, so this view model keeps no subscriber
        /// list of its own.
        /// </summary>
        public event EventHandler OnShutdownStarted
        {
            add => _shutdown.OnShutdownStarted += value;
            remove => _shutdown.OnShutdownStarted -= value;
        }

        private object _cachedView;
        private bool _newReleaseAvailable;
        private bool _isUserLoggedIn;

        /// <summary>
        /// Settable only inside the assembly. TrayIconView reads it to suppress balloons while the
        /// main window is active.
        /// </summary>
        public bool IsMainWindowActive { get; internal set; }

        /// <summary>
        /// Stays true once a new version is announced; installing it restarts the app.
        /// </summary>
        public bool NewReleaseAvailable
        {
            get => _newReleaseAvailable;
            private set => Set(ref _newReleaseAvailable, value);
        }

        /// <summary>
        /// The settings window belongs to a signed-in user: closing it brings the main window back.
        /// </summary>
        public bool CanShowSettings => _isUserLoggedIn;

        public TrayIconViewModel(IEvents events,
            ILog log,
            IDialogs dialogs,
            IShutdown shutdown,
            ICurrentConnection currentConnection) : base(events, log)
        {
            _dialogs = dialogs;
            _shutdown = shutdown;
            _currentConnection = currentConnection;
        }

        public void ShowApp(RoutedEventArgs e)
        {
            PublishMessage(new ShowAppCmd(), e);
        }

        public void ShowSettings(RoutedEventArgs e)
        {
            PublishMessage(new GoToSettingsCmd(), e);
        }

        public void Quit()
        {
            Log.UiAction(UiIntent.ContextMenu, "Tray popup");

            // With no active connection, the app shuts down without asking.
            if (_currentConnection.IsActive == false)
            {
                _shutdown.Shutdown("Tray popup");
                return;
            }

            _dialogs.Show(new GeneralDialogViewModel(
                description: () => Texts.ConfirmQuitDescription,
                title: () => Texts.ConfirmQuit,
                primaryButtonText: () => Texts.ButtonQuitApp,
                secondaryButtonText: () => Texts.ButtonCancel,
                primaryButtonAction: () => SyncTask.Run(() => _shutdown.Shutdown("Tray popup")),
                closeAction: () => Events.Publish(new ShowAppCmd())));
        }

        public Task Handle(NewUpdateAvailableEvent e) => SyncTask.Run(() => NewReleaseAvailable = true);

        public Task Handle(UserLoggedInEvent e) => SyncTask.Run(() =>
        {
            _isUserLoggedIn = true;
            // CanShowSettings is computed rather than stored, so bound controls only re-query it
            // when the change is announced here.
            NotifyOfPropertyChange(() => CanShowSettings);
        });

        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() =>
        {
            _isUserLoggedIn = false;
            NotifyOfPropertyChange(() => CanShowSettings);
        });

        public override object GetView(object context = null)
        {
            // Creates the view only on the first call and returns that same instance afterwards.
            return _cachedView ?? (_cachedView = base.GetView(context));
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Also records a view that was attached through another path, so GetView returns it
            // instead of creating another.
            _cachedView = view;
        }
    }
}
