/*
 * Coordinates user-requested VPN connects and disconnects with account, gateway and setting
 * events. Connect and Disconnect log the UI action and set the kill switch. They then delegate to
 * a VpnStateEventsProxy built over the same VPN service. Domain failures are published as
 * exception events and cancellations are only logged. Event handlers cache whether the VPN service
 * is active, the protocol setting and the kill switch flag. A connection started by the current OS
 * user is torn down when the VPN service is lost or its gateway disappears. Logout clears the VPN
 * service footprint once no connection remains active.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.KillSwitch;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.VpnStatus;

namespace LorbeRel.Teams.Domain.Vpn
{
    public class Vpn : IVpn,
                       IListen<UserLoggedOutEvent>,
                       IListen<UserLoggedInEvent>,
                       IListen<UserServicesChangedEvent>,
                       IListen<GatewaysChangedEvent>,
                       IListen<VpnProtocolSettingChangedEvent>,
                       IListen<IsKillSwitchEnabledChangedEvent>
    {
        private readonly IEvents _events;
        private readonly VpnStateEventsProxy _vpnStateProxy;
        private readonly IVpnService _vpnService;
        private readonly ILog _log;
        private readonly IKillSwitch _killSwitch;
        private readonly ICurrentConnection _currentConnection;
        /// <summary>
        /// Starts false, so Connect does nothing until a UserServicesChangedEvent has reported an
        /// active service.
        /// </summary>
        private bool _isVpnServiceActive;
        private VpnProtocolSetting _vpnProtocolSetting;
        private bool _isKillSwitchEnabled;

        public Vpn(ILog log, IEvents events, IVpnService vpnService, IBestServerPicker serverRatingCalculator, IVpnProtocolChooser vpnProtocolChooser, IKillSwitch killSwitch, ICurrentConnection currentConnection)
        {
            _log = log;
            _events = events;
            _vpnService = vpnService;
            _currentConnection = currentConnection;
            _killSwitch = killSwitch;
            _vpnStateProxy = new VpnStateEventsProxy(log, events, vpnService, serverRatingCalculator, vpnProtocolChooser);
        }

        public async Task Connect(Gateway gateway)
        {
            // No event or exception is raised here, so a connect request made while the service is
            // inactive is dropped silently.
            if (!_isVpnServiceActive) return;

            try
            {
                _log.UiAction(new VpnConnect(gateway, _vpnProtocolSetting));
                // The kill switch follows the cached flag before connecting, so a flag change made
                // while disconnected takes effect on the next connect.
                await ApplyKillSwitchSetting();
                await _vpnStateProxy.Connect(gateway ?? throw new ArgumentNullException(nameof(gateway)));
            }
            catch (DomainException e)
            {
                await _events.Publish(new VpnConnectExceptionEvent(gateway, e));
            }
            catch (OperationCanceledException)
            {
                _log.Info("Connect was cancelled");
            }
        }

        public async Task Disconnect()
        {
            try
            {
                // The kill switch is lifted first, so it is already off even if the proxy
                // disconnect below fails.
                await _killSwitch.Disable();

                // Logging is skipped when there is no active connection info, but the proxy
                // disconnect still runs.
                if (_currentConnection.ActiveInfo is not null)
                {
                    _log.UiAction(new VpnDisconnect(_currentConnection.ActiveInfo));
                }

                await _vpnStateProxy.Disconnect();
            }
            catch (DomainException e)
            {
                await _events.Publish(new VpnDisconnectExceptionEvent(e));
            }
            catch (OperationCanceledException)
            {
                _log.Info("Disconnect was cancelled");
            }
        }

        public Task Handle(UserLoggedInEvent e) => _vpnStateProxy.Handle(e);

        public async Task Handle(UserLoggedOutEvent e)
        {
            // The proxy handles the logout first. Only then is a connection started by the current
            // OS user torn down, which also disables the kill switch.
            await _vpnStateProxy.Handle(e);

            if (_currentConnection.IsActiveByCurrentOsUser)
            {
                await Disconnect();
            }

            try
            {
                // The footprint is cleared only when no connection is active at all, so a
                // connection not started by the current OS user is left alone. A DomainException
                // from the cleanup is swallowed so logout handling still completes.
                if (!_currentConnection.IsActive)
                {
                    await _vpnService.ClearFootprint();
                }
            }
            catch (DomainException) { }
        }

        public async Task Handle(UserServicesChangedEvent e)
        {
            // Stored whether true or false, so this event also enables Connect. Losing the service
            // disconnects only a connection started by the current OS user.
            _isVpnServiceActive = e.IsVpnServiceActive;
            if (!_isVpnServiceActive && _currentConnection.IsActiveByCurrentOsUser)
            {
                await Disconnect();
            }
        }

        public async Task Handle(GatewaysChangedEvent e)
        {
            if (_currentConnection.IsActiveByCurrentOsUser)
            {
                // If the active gateway id is missing from the new gateway dictionary, the
                // connection is dropped before the proxy sees the new gateways.
                if (!e.GatewaysDictionary.GetById(_currentConnection.ActiveInfo?.GatewayId).HasValue)
                {
                    await Disconnect();
                }
            }

            await _vpnStateProxy.Handle(e);
        }

        public async Task Handle(IsKillSwitchEnabledChangedEvent e)
        {
            _isKillSwitchEnabled = e.NewValue;

            // The flag is always stored, but it is applied at once only while the service is
            // active and a connection is up; otherwise it waits for the next Connect.
            if (!_isVpnServiceActive || !_currentConnection.IsActive) return;

            await ApplyKillSwitchSetting();
        }

        private async Task ApplyKillSwitchSetting()
        {
            if (_isKillSwitchEnabled)
            {
                await _killSwitch.Enable();
            }
            else
            {
                await _killSwitch.Disable();
            }
        }

        public Task Handle(VpnProtocolSettingChangedEvent e)
        {
            // Cached only for the UI action logged by Connect.
            return SyncTask.Run(() => { _vpnProtocolSetting = e.NewValue; });
        }
    }
}
