/*
 * Tray icon view that shows a balloon when the VPN state becomes disconnected, connecting or
 * connected. It only does so while notifications are enabled and the main window is not active. It
 * gets its view model from Caliburn's ViewModelLocator and subscribes through it to the shutdown
 * event; on shutdown it closes the balloon and popup and disposes itself. The enabled flag is
 * updated by a separate event and starts as false, so no balloon appears until that event has
 * reported true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using DalnoTro.Utils;
using Hardcodet.Wpf.TaskbarNotification;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using LorbeRel.Teams.Domain.VpnStatus;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.TrayIcon
{
    public partial class TrayIconView : TaskbarIcon
        , IListen<VpnStateNotifyEvent>
        , IListen<AreVpnNotificationsEnabledChangedEvent>
    {
        private bool _areVpnNotificationsEnabled;

        public TrayIconView()
        {
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // the located view model from the start.
            DataContext = ViewModelLocator.LocateForView(this);

            InitializeComponent();

            if (DataContext is TrayIconViewModel viewModel)
            {
                viewModel.OnShutdownStarted += OnShutdownStarted;
            }
        }

        public Task Handle(AreVpnNotificationsEnabledChangedEvent e) => SyncTask.Run(() =>
        {
            _areVpnNotificationsEnabled = e.NewValue;
        });

        public Task Handle(VpnStateNotifyEvent e) => SyncTask.Run(() =>
        {
            if (!_areVpnNotificationsEnabled || !(DataContext is TrayIconViewModel viewModel) || viewModel.IsMainWindowActive)
            {
                return;
            }

            // When no gateway info is present, the balloon title is formatted with an empty
            // gateway name.
            var gatewayName = e.VpnStateChangedEvent.VpnStateGatewayInfo.HasValue
                                          ? e.VpnStateChangedEvent.VpnStateGatewayInfo.Value.DisplayName
                                          : string.Empty;

            switch (e.VpnStateChangedEvent.State)
            {
                case Domain.Vpn.Models.VpnState.Disconnected:
                    ShowBalloon(string.Format(Texts.NotificationDisconnected, gatewayName), Texts.NotificationDisconnectedDescription);
                    break;
                case Domain.Vpn.Models.VpnState.Connecting:
                    ShowBalloon(string.Format(Texts.NotificationConnecting, gatewayName), Texts.NotificationConnectingDescription);
                    break;
                case Domain.Vpn.Models.VpnState.Connected:
                    ShowBalloon(string.Format(Texts.NotificationConnected, gatewayName), Texts.NotificationConnectedDescription);
                    break;
                // Any other VPN state shows no balloon.
                default:
                    return;
            }
        });

        private void ShowBalloon(string title, string description)
        {
            ShowBalloonTip(title, description, Icon, true);
        }

        private void OnShutdownStarted(object sender, EventArgs e)
        {
            CloseBalloon();
            TrayPopupResolved.IsOpen = false;
            // Disposing the TaskbarIcon removes the icon from the notification area.
            Dispose();
        }
    }
}
