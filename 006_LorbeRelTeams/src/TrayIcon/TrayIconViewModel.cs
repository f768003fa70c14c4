using System;
using System.Windows;
using DalnoTro.Utils;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Domain.VpnStatus;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Resources;
using LorbeRel.Teams.Shell;

namespace LorbeRel.Teams.TrayIcon
{
    /// <summary>
    /// Backs the tray icon. It keeps a single view and asks for confirmation before quitting while
    /// a connection is active.
    /// </summary>
    public class TrayIconViewModel : B2BScreen
    {
        private readonly IDialogs _dialogs;
        private readonly IShutdown _shutdown;
        private readonly ICurrentConnection _currentConnection;

        /// <summary>
        /// Subscriptions go straight to IShutdown, so handlers must be removed through this event
        /// or the service keeps them.
        /// </summary>
        public event EventHandler OnShutdownStarted
        {
            add => _shutdown.OnShutdownStarted += value;
            remove => _shutdown.OnShutdownStarted -= value;
        }

        private object _cachedView;

        public bool IsMainWindowActive { get; internal set; }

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

        /// <summary>
        /// With no active connection the app shuts down at once; otherwise the user must confirm in
        /// a dialog.
        /// </summary>
        public void Quit()
        {
            Log.UiAction(UiIntent.ContextMenu, "Tray popup");

            if (_currentConnection.IsActive == false)
            {
                _shutdown.Shutdown("Tray popup");
                return;
            }

            // Closing the dialog publishes ShowAppCmd; only the OK button shuts down.
            _dialogs.Show(new GeneralDialogViewModel(
                description: () => Texts.ConfirmQuitDescription,
                title: () => Texts.ConfirmQuit,
                primaryButtonText: () => Texts.ButtonQuitApp,
                secondaryButtonText: () => Texts.ButtonCancel,
                primaryButtonAction: () => SyncTask.Run(() => _shutdown.Shutdown("Tray popup")),
                closeAction: () => Events.Publish(new ShowAppCmd())));
        }

        /// <summary>
        /// Once a view is cached, it is returned whatever the context, so a second tray icon view
        /// is never created.
        /// </summary>
        public override object GetView(object context = null)
        {
            return _cachedView ?? (_cachedView = base.GetView(context));
        }

        /// <summary>
        /// The view Caliburn actually attached replaces the cache, so GetView returns that same
        /// instance.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            _cachedView = view;
        }
    }
}
