/*
 * Turns VpnReconnect events into domain events published through IEvents, and drives VpnReconnect
 * on user actions, login and gateway updates. State events are deduplicated against the last
 * published state; Connect and Disconnect publish Connecting or Disconnected themselves before the
 * VPN call, which also sets that baseline. At login a VPN that is not disconnected is kept in
 * _vpnStateThatNeedsFixing until gateways are known, then reconnected to its gateway by id, or
 * disconnected when that gateway is not listed. Errors are mapped to one of three event types by
 * kind.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    /// <summary>
    /// Events from present <see cref="Vpn.VpnReconnect"/>
    /// </summary>
    internal class VpnStateEventsProxy
    {
        private readonly ILog _log;
        private readonly IEvents _events;
        private readonly VpnReconnect _vpnReconnect;
        /// <summary>
        /// Starts empty and is emptied on logout, so after login FixInitialVpnState waits for a
        /// GatewaysChangedEvent.
        /// </summary>
        private GatewaysDictionary _gatewaysDictionary = new GatewaysDictionary();
        /// <summary>
        /// Baseline for deduplication; StateChanged replaces it by compare-exchange,
        /// PublishStateChanged by plain assignment.
        /// </summary>
        private VpnStateChangedEvent _lastPublishedVpnStateChangedEvent;
        /// <summary>
        /// State found at login whose gateway still has to be resolved; Connect and Disconnect set
        /// it to null, so FixInitialVpnState acts on it once.
        /// </summary>
        private VpnStateEventArgs _vpnStateThatNeedsFixing;

        public VpnStateEventsProxy(
            ILog log,
            IEvents events,
            IVpnService vpnService,
            IBestServerPicker serverRatingCalculator,
            IVpnProtocolChooser vpnProtocolChooser
        )
        {
            _log = log;
            _events = events;
            _vpnReconnect = new VpnReconnect(log, vpnService, serverRatingCalculator, vpnProtocolChooser);
            _vpnReconnect.OnStateChanged += StateChanged;
            _vpnReconnect.OnErrorOccured += ErrorOccured;
        }

        #region IHandle

        public Task Handle(UserLoggedOutEvent a)
        {
            return SyncTask.Run(() => { _gatewaysDictionary = new GatewaysDictionary(); });
        }

        public async Task Handle(UserLoggedInEvent a)
        {
            try
            {
                var vpnState = await _vpnReconnect.GetCurrentState();

                // A disconnected VPN needs no fixing; publishing Disconnected also sets the
                // baseline.
                if (vpnState.ConnectionState == VpnState.Disconnected)
                {
                    PublishDisconnected();
                    return;
                }

                // Kept so the later gateway update can resolve it.
                _vpnStateThatNeedsFixing = vpnState;
                // Gateways are already known, so the state is fixed right away.
                if (!_gatewaysDictionary.IsEmpty)
                {
                    await FixInitialVpnState();
                    return;
                }

                // Republish for other clients to notice state after login, before the VPN gateways get updated
                // The state published before the login is no baseline for it, so it goes out even if unchanged.
                _lastPublishedVpnStateChangedEvent = null;
                StateChanged(this, vpnState);
            }
            catch (DomainException)
            {
                PublishDisconnected();
            }
            catch (OperationCanceledException ex)
            {
                _log.Warn($"(Dis)Connect from {nameof(FixInitialVpnState)} was cancelled", ex);
            }
        }

        private async Task FixInitialVpnState()
        {
            if (_vpnStateThatNeedsFixing == null)
            {
                return;
            }

            // Example: at login the VPN was up on gateway id G; if G is listed, Connect reconnects
            // to it and picks servers afresh; if G is not listed, or the state had no gateway
            // info, Disconnect runs.
            var gateway = GetGateway(_vpnStateThatNeedsFixing.VpnStateGatewayInfo);

            if (gateway.HasValue)
            {
                // Rebalance connection
                await Connect(gateway.Value);
            }
            else
            {
                await Disconnect();
            }
        }

        public async Task Connect(Gateway gateway)
        {
            _vpnStateThatNeedsFixing = null;
            // Published before VpnReconnect picks a server, so it has no host, Unknown protocol
            // and attempt id 0; it becomes the deduplication baseline.
            PublishStateChanged(new VpnStateChangedEvent(
                VpnState.Connecting,
                new VpnStateGatewayInfo(
                    Option<string>.None,
                    gateway.Name,
                    gateway.Id,
                    gateway.Type,
                    VpnTechnology.Unknown,
                    0
                ),
                true
            ));

            await _vpnReconnect.Connect(gateway);
        }

        public async Task Disconnect()
        {
            _vpnStateThatNeedsFixing = null;
            // Published first, so subscribers see Disconnected before the service call completes.
            PublishDisconnected();

            await _vpnReconnect.Disconnect();
        }

        public async Task Handle(GatewaysChangedEvent e)
        {
            // Stored before FixInitialVpnState so the pending gateway can be looked up;
            // VpnReconnect then gets the update and may move its retry queue.
            _gatewaysDictionary = e.GatewaysDictionary;

            await FixInitialVpnState();

            await _vpnReconnect.Handle(e);
        }

        #endregion

        #region VpnReconnect Proxying

        private void StateChanged(object _, VpnStateEventArgs e)
        {
            _log.Info($"Got VpnState: {e.ConnectionState} ({e.InternalStateName}): {e.VpnStateGatewayInfo}");
            var lastEvent = _lastPublishedVpnStateChangedEvent;

            // Example: with Connected for info X last published, an incoming Connected for X is
            // dropped while a Disconnected is published; with nothing published yet,
            // IsSameAsLastOne is false.
            if (!IsSameAsLastOne(e, lastEvent))
            {
                var toPublish = new VpnStateChangedEvent(
                    e.ConnectionState,
                    e.VpnStateGatewayInfo,
                    e.IsFromCurrentOsUser
                );

                // Publishes only if the baseline is still the value read above; if another call
                // replaced it in between, this event is dropped.
                if (ReferenceEquals(lastEvent, Interlocked.CompareExchange(ref _lastPublishedVpnStateChangedEvent, toPublish, lastEvent)))
                {
                    _events.PublishAndForget(toPublish);
                    LogVpnState(e);
                }
            }
        }

        private void LogVpnState(VpnStateEventArgs e)
        {
            // Only Connecting and Connected states that carry gateway info are logged as UI
            // actions.
            if (!e.VpnStateGatewayInfo.HasValue)
            {
                return;
            }

            switch (e.ConnectionState)
            {
                case VpnState.Connecting:
                    _log.UiAction(new VpnConnecting(e.VpnStateGatewayInfo.Value));
                    break;
                case VpnState.Connected:
                    _log.UiAction(new VpnConnected(e.VpnStateGatewayInfo.Value));
                    break;
            }
        }


        private void ErrorOccured(object _, VpnErrorEventArgs e)
        {
            // Authentication and missing-certificate errors get their own event types; every other
            // kind carries the error code and message.
            switch (e.VpnError)
            {
                case VpnError.AuthenticationError:
                    _events.PublishAndForget(new VpnAuthenticationErrorOccuredEvent(e.VpnStateGatewayInfo));
                    break;

                case VpnError.CertificateMissingInSystem:
                    _events.PublishAndForget(new VpnCertificateErrorOccuredEvent(e.VpnStateGatewayInfo));
                    break;

                default:
                    _events.PublishAndForget(new VpnOtherErrorOccuredEvent(e.VpnStateGatewayInfo, e.ErrorCode, e.ErrorMsg));
                    break;
            }
        }

        #endregion

        private void PublishStateChanged(VpnStateChangedEvent e)
        {
            // Skips deduplication: always publishes and overwrites the baseline.
            _events.PublishAndForget(_lastPublishedVpnStateChangedEvent = e);
        }

        private void PublishDisconnected()
        {
            PublishStateChanged(new VpnStateChangedEvent(
                VpnState.Disconnected,
                Option<VpnStateGatewayInfo>.None,
                true
            ));
        }

        private Option<Gateway> GetGateway(Option<VpnStateGatewayInfo> vpnStateGatewayInfo)
        {
            if (!vpnStateGatewayInfo.HasValue)
            {
                return Option<Gateway>.None;
            }

            return _gatewaysDictionary.GetById(vpnStateGatewayInfo.Value.GatewayId);
        }

        private static bool IsSameAsLastOne(VpnStateEventArgs e, VpnStateChangedEvent lastPublishedEvent)
        {
            // A null last event makes the state comparison false, so the first state always
            // publishes; the gateway info is compared with Equals.
            return lastPublishedEvent?.State == e.ConnectionState
                   && lastPublishedEvent.VpnStateGatewayInfo.Equals(e.VpnStateGatewayInfo);
        }
    }
}
