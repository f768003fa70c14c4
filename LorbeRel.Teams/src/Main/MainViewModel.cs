/*
 * Backs the main window: it keeps the gateway list split into organization and shared collections,
 * tracks the current VPN connection state as a state object, and turns button actions into calls
 * on the VPN, gateway, dialog and browser services. Most data arrives through the Handle
 * overloads, which rebuild the collections, set the loading flags or replace the state object.
 * RefreshGateways and CancelRefreshGateways share one cancellation source field. Closing has two
 * paths. The ✕ only shows a quit confirmation and refuses the close, while ForceClose sets a flag
 * that lets CanClose and TryClose fall through to the base screen.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using DalnoTro.Utils;
using LorbeRel.Teams.Browser;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.Log;
using ILog = LorbeRel.Teams.Domain.Log.ILog;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Main.VpnStates;
using LorbeRel.Teams.Resources;
using LorbeRel.Teams.Shell;
using LorbeRel.Teams.TrayIcon;

namespace LorbeRel.Teams.Main
{
    public class MainViewModel : B2BScreen,
        IOnlyOneActiveWindow,
        IListen<GatewaysChangedEvent>,
        IListen<InitialGatewaysLoadFailedEvent>,
        IListen<UserLoggedOutEvent>,
        IListen<VpnStateChangedEvent>,
        IListen<VpnConnectExceptionEvent>,
        IListen<UserServicesChangedEvent>
    {
        private readonly IVpn _vpn;
        private readonly IGateways _gateways;
        private readonly IDialogs _dialogs;
        private readonly IShutdown _shutdown;
        private readonly IBrowser _browser;

        /// <summary>
        /// True only while ForceClose runs; it makes CanClose and TryClose defer to the base screen
        /// instead of asking to quit.
        /// </summary>
        private bool _isForceClosing;
        /// <summary>
        /// The source for the refresh in progress, or null when none is tracked; RefreshGateways
        /// creates it and CancelRefreshGateways cancels it.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        private bool _isRefreshingGateways;

        private VpnState _currentVpnConnectionState = new DisconnectedVpnState();

        /// <summary>
        /// Starts true; the first GatewaysChangedEvent or InitialGatewaysLoadFailedEvent sets it
        /// false, and UserLoggedOutEvent sets it true again.
        /// </summary>
        private bool _isGatewaysListLoadingFirstTime = true;

        private bool _isGatewaysListLoadingError;
        private bool _isVpnServiceActive;
        public BindableCollection<Gateway> OrganizationGateways { get; } = new BindableCollection<Gateway>(); 
        public BindableCollection<Gateway> SharedGateways { get; } = new BindableCollection<Gateway>(); 

        public MainViewModel(IEvents events,
            TrayIconViewModel trayIconViewModel,
            IVpn vpn,
            IGateways gateways,
            IDialogs dialogs,
            ILog log,
            IShutdown shutdown,
            IBrowser browser) : base(events, log)
        {
            TrayIcon = trayIconViewModel;
            _vpn = vpn;
            _gateways = gateways;
            _dialogs = dialogs;
            _shutdown = shutdown;
            _browser = browser;
        }

        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.Main;

        public TrayIconViewModel TrayIcon { get; }

        public VpnState CurrentVpnConnectionState
        {
            get => _currentVpnConnectionState;
            private set
            {
                // An error state is not replaced by a disconnected state.
                if (_currentVpnConnectionState is ErrorVpnState && value is DisconnectedVpnState)
                {
                    return; 
                }

                // Every other change is stored, including an error replacing an error or
                // Connecting replacing an error; for example Error then Disconnected keeps Error,
                // while Error then Connecting shows Connecting.
                Set(ref _currentVpnConnectionState, value);
            }
        }

        public bool IsRefreshingGateways
        {
            get => _isRefreshingGateways;
            private set => Set(ref _isRefreshingGateways, value);
        }

        public bool IsGatewaysListLoadingFirstTime
        {
            get => _isGatewaysListLoadingFirstTime;
            private set => Set(ref _isGatewaysListLoadingFirstTime, value);
        }

        public bool IsGatewaysListLoadingError
        {
            get => _isGatewaysListLoadingError;
            private set => Set(ref _isGatewaysListLoadingError, value);
        }

        public bool IsVpnServiceActive
        {
            get => _isVpnServiceActive;
            // Unlike the other flags this setter is public; UserServicesChangedEvent also sets it.
            set => Set(ref _isVpnServiceActive, value);
        }

        public async void RefreshGateways()
        {
            Log.UiAction(UiIntent.Button, nameof(RefreshGateways));
            IsRefreshingGateways = true;
            // The local copy keeps this call's source, so the cleanup in finally refers to it even
            // after another refresh or a cancel has replaced the field.
            var cts = _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                await _gateways.ForceRefresh(cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is only logged; the error flag and dialog are left untouched.
                Log.Info("RefreshGateways cancelled");
            }
            catch (DomainException ex)
            {
                // The error flag set here stays until a later GatewaysChangedEvent clears it.
                IsGatewaysListLoadingError = true;
                _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorGatewaysCheckFailedTitle, ex: ex);
            }
            finally
            {
                IsRefreshingGateways = false;
                // The field is cleared only if it still holds this call's source, so an older
                // refresh that finishes late does not drop a newer refresh's source; after a
                // cancel the field is already null and stays so.
                if (cts == _cancellationTokenSource)
                {
                    _cancellationTokenSource = null;
                }
            }
        }

        public void CancelRefreshGateways()
        {
            Log.UiAction(UiIntent.Button, $"Cancel {nameof(RefreshGateways)}");
            // With no tracked refresh the field is null and nothing is cancelled; otherwise
            // RefreshGateways treats an OperationCanceledException from the refresh by logging
            // only.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }

        public async Task ToggleGatewayAsync(Gateway gateway)
        {
            if (gateway == null)
            {
                Log.Warn("ToggleGateway() got null despite all the effort :( Ignoring...\r\n" + Environment.StackTrace);
                return; // This guards against a potential race condition of a state change (someone else disconnected while the button functionality was processed)
            }

            // Disconnects only when the current state is active for this very gateway; in every
            // other case it connects. For example, while connected to gateway 5, toggling gateway
            // 5 disconnects and toggling gateway 7 calls Connect with gateway 7.
            if (CurrentVpnConnectionState.IsActive &&
                CurrentVpnConnectionState.GatewayId == gateway.Id)
            {
                await _vpn.Disconnect();
            }
            else
            {
                await _vpn.Connect(gateway);
            }
        }

        /// <summary>
        /// Runs ToggleGatewayAsync without returning its task to the caller.
        /// </summary>
        public async void ToggleGateway(Gateway gateway)
        {
            await ToggleGatewayAsync(gateway);
        }

        /// <summary>
        /// The window hides instead of closing when it loses focus; ShowAppCmd shows it again.
        /// </summary>
        public void Hide()
        {
            (GetView() as System.Windows.Window)?.Hide();
        }

        /// <summary>
        /// Opens the support request page in the browser.
        /// </summary>
        public void GetHelpButton()
        {
            Log.UiAction(UiIntent.OtherButton, nameof(GetHelpButton));
            _browser.OpenHelp();
        }

        #region EventHandling

        public Task Handle(GatewaysChangedEvent e)
        {
            // Both lists are cleared and rebuilt on each change rather than merged.
            return SyncTask.Run(() =>
            {
                OrganizationGateways.Clear();
                // Where keeps the source order, so each list stays ordered by distance; a gateway
                // whose type is neither Private nor Shared lands in neither list.
                OrganizationGateways.AddRange(e.GatewaysOrderedByDistance.Where(g => g.Type == GatewayType.Private));

                SharedGateways.Clear();
                SharedGateways.AddRange(e.GatewaysOrderedByDistance.Where(g => g.Type == GatewayType.Shared));

                // A successful load clears both flags, including an error left by a failed
                // refresh.
                IsGatewaysListLoadingFirstTime = false;
                IsGatewaysListLoadingError = false;
            });
        }

        public Task Handle(InitialGatewaysLoadFailedEvent a)
        {
            return SyncTask.Run(() =>
            {
                IsGatewaysListLoadingFirstTime = false;
                IsGatewaysListLoadingError = true;
            });
        }

        public Task Handle(UserLoggedOutEvent a)
        {
            return SyncTask.Run(() =>
            {
                // Resets the first-load flag and empties both lists for the next login.
                IsGatewaysListLoadingFirstTime = true;
                CurrentVpnConnectionState = new DisconnectedVpnState();
                OrganizationGateways.Clear();
                SharedGateways.Clear();
            });
        }

        public Task Handle(VpnStateChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                CurrentVpnConnectionState = Map(e);
            });
        }

        /// <summary>
        /// A failed connect shows the error state with the gateway, so Reconnect can retry it. The
        /// Disconnected state that follows does not replace it.
        /// </summary>
        public Task Handle(VpnConnectExceptionEvent e)
        {
            return SyncTask.Run(() =>
            {
                CurrentVpnConnectionState = new ErrorVpnState(_vpn, Log, e.Gateway);
            });
        }

        public Task Handle(UserServicesChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsVpnServiceActive = e.IsVpnServiceActive;
            });
        }

        #endregion

        public override void CanClose(Action<bool> callback)
        {
            // During ForceClose the base screen decides; otherwise the quit dialog is shown and
            // the close is refused.
            if (_isForceClosing)
            {
                base.CanClose(callback);
                return;
            }

            Log.UiAction(UiIntent.Close, "Main window close");
            _dialogs.Show(new GeneralDialogViewModel(
                () => Texts.ConfirmQuit,
                description: () => Texts.ConfirmQuitDescription,
                primaryButtonText: () => Texts.ButtonQuitApp,
                secondaryButtonText: () => Texts.ButtonCancel,
                primaryButtonAction: () => SyncTask.Run(() =>
                {
                    // Quit runs the application shutdown with the same reason text as the logged
                    // UI action.
                    _shutdown.Shutdown("Main window close");
                }),
                secondaryButtonAction: () => Events.Publish(new ShowAppCmd())));
            // The close is refused on this path, so the window stays open until Quit shuts the app
            // down or ForceClose runs; Cancel publishes ShowAppCmd to show the window again.
            callback(false);
        }

        /// <summary>
        /// The ✕ asks to quit without closing the window: the quit dialog hides it and Cancel shows
        /// it again, and WPF refuses to show a window while its Closing runs. ForceClose closes it.
        /// </summary>
        public override void TryClose(bool? dialogResult = null)
        {
            if (_isForceClosing)
            {
                base.TryClose(dialogResult);
                return;
            }

            // The no-op callback discards CanClose's answer, so base.TryClose never runs on this
            // path.
            CanClose(_ => { });
        }

        public void ForceClose()
        {
            // The flag is set only around this TryClose call, so later ✕ clicks ask to quit again.
            _isForceClosing = true;
            TryClose();
            _isForceClosing = false;
        }

        public Task<ExpandoObject?> GetInitialWindowSettings()
        {
            // Resolves immediately to null.
            return Task.FromResult((ExpandoObject?)null);
        }

        private VpnState Map(VpnStateChangedEvent e)
        {
            // Translates the domain state enum into view state objects; Connecting and Connected
            // read VpnStateGatewayInfo with the null-forgiving operator, so those events are
            // expected to carry it.
            switch (e.State)
            {
                case Domain.Vpn.Models.VpnState.Disconnected:
                    // While an error is shown, the property setter drops this Disconnected state.
                    return new DisconnectedVpnState();
                case Domain.Vpn.Models.VpnState.Connecting:
                    return new ConnectingVpnState(
                        _vpn, 
                        Log, 
                        e.VpnStateGatewayInfo!.Value.GatewayId, 
                        e.VpnStateGatewayInfo!.Value.DisplayName);
                case Domain.Vpn.Models.VpnState.Connected:
                    return new ConnectedVpnState(
                        _vpn, 
                        Log, 
                        e.VpnStateGatewayInfo!.Value.GatewayId, 
                        e.VpnStateGatewayInfo!.Value.DisplayName);
                default:
                    // Any other enum value becomes an error state that carries no gateway.
                    return new ErrorVpnState(_vpn, Log, Option<Gateway>.None);
            }
        }
    }
}
