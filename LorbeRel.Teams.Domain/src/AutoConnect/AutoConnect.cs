/*
 * Decides when to connect the VPN automatically, using state gathered from events: login, the
 * chosen or default gateway, trusted Wi-Fi networks, the app and Wi-Fi auto-connect flags, the
 * current SSID, the VPN service status and the protocol setting. After relevant events it runs two
 * checks. App auto-connect connects when the service is active, the flag is on and no connection
 * is active. Wi-Fi auto-connect additionally needs a current SSID that is not in the trusted list.
 * Both checks also need a logged-in user and a gateway, and a gateway exists only after the first
 * AutoConnectToGatewayChangedEvent following login.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Settings.AutoConnect.Events;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.VpnStatus;
using LorbeRel.Teams.Domain.WiFi;

namespace LorbeRel.Teams.Domain.AutoConnect
{
    public class AutoConnect :
        IListen<UserLoggedOutEvent>,
        IListen<UserLoggedInEvent>,
        IListen<AutoConnectToGatewayChangedEvent>,
        IListen<AutoConnectTrustedNetworksChangedEvent>,
        IListen<IsAppAutoConnectEnabledChangedEvent>,
        IListen<IsWiFiAutoConnectEnabledChangedEvent>,
        IListen<WiFiChangedEvent>,
        IListen<UserServicesChangedEvent>,
        IListen<GatewaysChangedEvent>,
        IListen<VpnProtocolSettingChangedEvent>
    {
        private readonly ILog _log;
        private readonly IVpn _vpn;
        private readonly ICurrentConnection _currentConnection;
        /// <summary>
        /// Stays false until the first gateway setting arrives after login. While it is false,
        /// AutoConnectGateway is None, so neither check connects.
        /// </summary>
        private bool _isAutoConnectGatewayFirstSetAfterLogin;
        private Option<string> _currentWiFiSsid;
        private Option<Gateway> _setAutoConnectGateway;
        private Option<Gateway> _autoConnectDefaultGateway;
        /// <summary>
        /// An explicitly set gateway wins. With none set, the default picked from
        /// GatewaysChangedEvent is used.
        /// </summary>
        private Option<Gateway> AutoConnectGateway =>
            !_isAutoConnectGatewayFirstSetAfterLogin
                ? Option<Gateway>.None
                : !_setAutoConnectGateway.HasValue
                    ? _autoConnectDefaultGateway
                    : _setAutoConnectGateway;
        /// <summary>
        /// Null means the list has not been loaded yet, and the Wi-Fi check will not connect until
        /// it has.
        /// </summary>
        private List<string> _trustedNetworks;
        /// <summary>
        /// Null until first loaded. Only that first value triggers an app auto-connect check; later
        /// changes are just stored.
        /// </summary>
        private bool? _isAppAutoConnectEnabled;
        private bool _isWiFiAutoConnectEnabled;
        private bool _isVpnServiceActive;
        private VpnProtocolSetting _vpnProtocolSetting;
        private bool _isUserLoggedIn;

        public AutoConnect(
            ILog log,
            IVpn vpn,
            ICurrentConnection currentConnection)
        {
            _log = log;
            _vpn = vpn;
            _currentConnection = currentConnection;
            ResetState();
        }

        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() => ResetState());

        /// <summary>
        /// Only the first gateway event after login runs both checks. Later events only update the
        /// chosen gateway.
        /// </summary>
        public async Task Handle(AutoConnectToGatewayChangedEvent e)
        {
            _setAutoConnectGateway = e.NewGateway;
            if (_isAutoConnectGatewayFirstSetAfterLogin)
            {
                return;
            }

            _isAutoConnectGatewayFirstSetAfterLogin = true;
            await AppAutoConnectIfCorrectState();
            await WiFiAutoConnectIfCorrectState();
        }

        public async Task Handle(AutoConnectTrustedNetworksChangedEvent e)
        {
            // True when the current SSID was in the old list but not in the new one. Example: the
            // old list is {Home, Office}, the new one is {Home} and the current SSID is Office, so
            // this is true. Only then, or on the first load, does the Wi-Fi check run again.
            var hasCurrentWiFiBecomeUntrusted = _currentWiFiSsid.HasValue && _trustedNetworks != null && _trustedNetworks.Except(e.TrustedWiFis)
                .Contains(_currentWiFiSsid.Value);
            var wasLoadedFirstTime = _trustedNetworks == null;

            _trustedNetworks = e.TrustedWiFis;
            if (hasCurrentWiFiBecomeUntrusted || wasLoadedFirstTime)
            {
                await WiFiAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(IsAppAutoConnectEnabledChangedEvent e)
        {
            var wasLoadedFirstTime = !_isAppAutoConnectEnabled.HasValue;

            _isAppAutoConnectEnabled = e.NewValue;

            if (wasLoadedFirstTime)
            {
                await AppAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(IsWiFiAutoConnectEnabledChangedEvent e)
        {
            _isWiFiAutoConnectEnabled = e.NewValue;
            await WiFiAutoConnectIfCorrectState();
        }

        public async Task Handle(WiFiChangedEvent e)
        {
            _currentWiFiSsid = e.Ssid;
            await WiFiAutoConnectIfCorrectState();
        }

        public async Task Handle(UserServicesChangedEvent e)
        {
            // Only a change from inactive to active triggers the checks. Staying active or turning
            // inactive just stores the value.
            var vpnServiceActiveChanged = e.IsVpnServiceActive && !_isVpnServiceActive;

            _isVpnServiceActive = e.IsVpnServiceActive;

            if (vpnServiceActiveChanged)
            {
                await AppAutoConnectIfCorrectState();
                await WiFiAutoConnectIfCorrectState();
            }
        }

        public Task Handle(GatewaysChangedEvent e) => SyncTask.Run(() =>
        {
            // The list is ordered by distance, so this takes the nearest private gateway, or the
            // nearest shared one if there is no private gateway.
            var defaultGateway =
                e.GatewaysOrderedByDistance.FirstOrDefault(x => x.Type == GatewayType.Private) ??
                e.GatewaysOrderedByDistance.FirstOrDefault(x => x.Type == GatewayType.Shared);
            _autoConnectDefaultGateway = defaultGateway;
        });

        public Task Handle(VpnProtocolSettingChangedEvent e) => SyncTask.Run(() =>
            _vpnProtocolSetting = e.NewValue);

        /// <summary>
        /// Login runs both checks. They connect only once the gateway setting has also arrived
        /// after login.
        /// </summary>
        public async Task Handle(UserLoggedInEvent e)
        {
            _isUserLoggedIn = true;
            await AppAutoConnectIfCorrectState();
            await WiFiAutoConnectIfCorrectState();
        }

        /// <summary>
        /// The current SSID and protocol setting are not reset, so they carry over to the next
        /// login.
        /// </summary>
        private void ResetState()
        {
            _isAutoConnectGatewayFirstSetAfterLogin = false;
            _setAutoConnectGateway = Option<Gateway>.None;
            _autoConnectDefaultGateway = Option<Gateway>.None;
            _trustedNetworks = null;
            _isAppAutoConnectEnabled = null;
            _isWiFiAutoConnectEnabled = false;
            _isVpnServiceActive = false;
            _isUserLoggedIn = false;
        }

        /// <summary>
        /// Connects only on an untrusted Wi-Fi network. A null trusted list, a trusted current
        /// SSID, a missing SSID, an active connection or a missing gateway each block it.
        /// </summary>
        private async Task WiFiAutoConnectIfCorrectState()
        {
            if (_isVpnServiceActive &&
                _isWiFiAutoConnectEnabled &&
                !_currentConnection.IsActive &&
                _currentWiFiSsid.HasValue &&
                _trustedNetworks != null &&
                !_trustedNetworks.Contains(_currentWiFiSsid.Value) &&
                AutoConnectGateway.HasValue &&
                _isUserLoggedIn)
            {
                _log.UiAction(new VpnAutoConnect(AutoConnectGateway.Value, _vpnProtocolSetting));
                await _vpn.Connect(AutoConnectGateway.Value);
            }
        }

        /// <summary>
        /// Unlike the Wi-Fi check, this needs no SSID or trusted list. The nullable flag must be
        /// exactly true, so a value that has not been loaded yet (null) blocks connecting.
        /// </summary>
        private async Task AppAutoConnectIfCorrectState()
        {
            if (_isVpnServiceActive && _isAppAutoConnectEnabled == true && _currentConnection.IsActive == false)
            {
                if (AutoConnectGateway.HasValue && _isUserLoggedIn)
                {
                    _log.UiAction(new VpnAutoConnect(AutoConnectGateway.Value, _vpnProtocolSetting));
                    await _vpn.Connect(AutoConnectGateway.Value);
                }
            }
        }
    }
}
