/*
 * Drives a VPN service toward one chosen gateway and retries after unexpected disconnects. Connect
 * and Disconnect update a VpnRetryQueue under _lockObject and schedule the actual service calls on
 * a TaskQueue. The service's state and error events come back through StateChanged and
 * ErrorOccured, which drop events from other OS users or from older connection attempts. A
 * Disconnected event for the current attempt is swallowed when a retry can be scheduled: the same
 * server under a new attempt id if it had connected, otherwise the next server. Gateway list
 * updates go through Handle, which reconnects when the current server vanished or republishes the
 * last state with refreshed gateway details.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Vpn.Models;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Gateways;

namespace LorbeRel.Teams.Domain.Vpn
{
    /// <summary>
    /// Handles basic VPN interactions.
    /// </summary>
    public class VpnReconnect
    {
        // Care must be taken, that changes in the reconnection state happen, when the lock is held. lockObject must NOT be held when notifying observers that
        // update their own state, that may try to access Vpn components, as this can lead to deadlock. 

        // Having shared state, updating it and later notifying on it, can have problems, as the order in which those events happen are non-deterministic.
        // This is why TaskQueue has been introduced, so we are sure that Connect calls and Disconnect calls are scheduled in correct order.


        private readonly ILog _log;
        /// <summary>
        /// Its Current is the attempt that incoming service events are matched against.
        /// </summary>
        private readonly VpnRetryQueue _vpnRetryQueue;
        private readonly IVpnService _vpnService;

        /// <summary>
        /// Set when the current attempt reports Connected and cleared by ConnectInternal before
        /// each attempt; TryReconnect uses it to choose between retrying the same server and moving
        /// to the next one.
        /// </summary>
        private bool _hasConnectedToThisServer;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Last state forwarded or synthesised by this class; it stays null until the first event,
        /// and Handle uses it to republish with refreshed gateway info.
        /// </summary>
        private VpnStateEventArgs _lastState;

        private readonly TaskQueue _vpnServiceTaskQueue;

        public VpnReconnect(ILog log, IVpnService vpnService, IBestServerPicker serverRatingCalculator, IVpnProtocolChooser vpnProtocolChooser)
        {
            _log = log;
            _vpnRetryQueue = new VpnRetryQueue(serverRatingCalculator, vpnProtocolChooser);
            _vpnService = vpnService;
            _vpnServiceTaskQueue = new TaskQueue();

            // Every service event passes through the filters in StateChanged and ErrorOccured
            // before this class's own subscribers see it.
            _vpnService.OnStateChanged += StateChanged;
            _vpnService.OnErrorOccured += ErrorOccured;
        }

        /// <summary>
        /// Connected, Connecting, Disconnected events after Connect and Disconnect calls.
        /// </summary>
        public event EventHandler<VpnStateEventArgs> OnStateChanged;

        /// <summary>
        /// TransportError and AuthenticationFailed errors for VPN.
        /// </summary>
        public event EventHandler<VpnErrorEventArgs> OnErrorOccured;

        public Task<VpnStateEventArgs> GetCurrentState()
        {
            return _vpnService.GetCurrentState();
        }

        public Task Connect(Gateway gateway)
        {
            lock (_lockObject)
            {
                // Reset starts a fresh server history for this gateway and MoveNext picks the
                // first server with a new attempt id; the choice is captured now, so the queued
                // connect uses it even if the queue moves on before the task runs.
                var currentServerToConnectTo = _vpnRetryQueue.Reset(gateway).MoveNext().Current;

                return _vpnServiceTaskQueue.Enqueue(c => ConnectInternal(currentServerToConnectTo, c));
            }
        }

        public Task Disconnect()
        {
            lock (_lockObject)
            {
                // Reports the server in use to the picker before Clear drops it; Clear also makes
                // IsEmpty true, so afterwards StateChanged forwards every state unfiltered and
                // ErrorOccured forwards no errors.
                _vpnRetryQueue.DislikeCurrent();
                _vpnRetryQueue.Clear();

                return _vpnServiceTaskQueue.Enqueue(_ => _vpnService.Disconnect());
            }
        }

        public async Task Handle(GatewaysChangedEvent e)
        {
            try
            {
                var shouldBePublished = false;
                VpnStateEventArgs publishedState = null;
                Task reconnectTask = null;

                lock (_lockObject)
                {
                    // Handle swaps in the gateway with the same id from the new list, or clears
                    // the queue if it is gone; TryMoveIfCurrentDisappeared then picks a new server
                    // when the current IP and protocol pair is no longer offered.
                    if (_vpnRetryQueue.Handle(e).TryMoveIfCurrentDisappeared())
                    {
                        // Unlike Connect, _vpnRetryQueue.Current is read when the queued task
                        // runs, not when it is enqueued.
                        reconnectTask = _vpnServiceTaskQueue.Enqueue(c => ConnectInternal(_vpnRetryQueue.Current, c));
                    }
                    else
                    {
                        // A null _lastState also passes this check;
                        // HasGatewayInfoChangedFromLastEvent then rejects it.
                        if (_lastState?.ConnectionState != VpnState.Disconnected)
                        {
                            if (HasGatewayInfoChangedFromLastEvent())
                            {
                                // Keeps the connection state and internal name but carries the
                                // refreshed gateway info, and stores it so the next comparison
                                // starts from it.
                                _lastState = publishedState = new VpnStateEventArgs(_lastState.ConnectionState, _lastState.IsFromCurrentOsUser, _vpnRetryQueue.Current, _lastState.InternalStateName);
                                shouldBePublished = true;
                            }
                        }
                    }
                }

                // The reconnect path raises no event here; its state changes arrive from the
                // service through StateChanged.
                if (reconnectTask != null)
                {
                    await reconnectTask;
                }
                else if (shouldBePublished)
                {
                    OnStateChanged?.Invoke(this, publishedState);
                }
            }
            catch (DomainException ex)
            {
                _log.Warn("Reconnect exception", ex);
            }
            catch (OperationCanceledException)
            {
                _log.Info($"Reconnect (because of Gateways update) was cancelled");
            }
        }

        private bool HasGatewayInfoChangedFromLastEvent()
        {
            // Needs both a chosen server and a last state carrying gateway info; when Equals finds
            // them the same, nothing is published.
            return _vpnRetryQueue.Current != null && _lastState != null && _lastState.VpnStateGatewayInfo.HasValue && !_lastState.VpnStateGatewayInfo.Value.Equals(_vpnRetryQueue.Current);
        }

        /// <summary>
        /// Cancellation is checked before and after taking the lock, so a cancelled queued attempt
        /// neither resets _hasConnectedToThisServer nor calls the service; once the service call
        /// starts the token is not consulted again.
        /// </summary>
        private async Task ConnectInternal(VpnStateGatewayInfo vpnStateGatewayInfo, System.Threading.CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            lock (_lockObject)
            {
                // Reset for each attempt, so a Disconnected arriving before any Connected counts
                // as a failed server in TryReconnect.
                _hasConnectedToThisServer = false;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            _log.Info($"Will try to connect to {vpnStateGatewayInfo.ConnectAttemptId}:{vpnStateGatewayInfo.HostName} ({vpnStateGatewayInfo.VpnProtocol})");

            await _vpnService.Connect(vpnStateGatewayInfo);
        }

        private void ErrorOccured(object sender, VpnErrorEventArgs e)
        {
            _log.Info($"Got VpnError {e.VpnError}: {e.ErrorMsg} ({e.ErrorCode}): {e.VpnStateGatewayInfo}");

            // An error is forwarded only while a gateway is chosen, for the current OS user and
            // for the attempt in Current; errors from an earlier attempt id are dropped.
            if (!_vpnRetryQueue.IsEmpty && e.IsFromCurrentOsUser && IsCurrentConnectionAttempt(e.VpnStateGatewayInfo))
            {
                OnErrorOccured?.Invoke(sender, e);
            }
        }

        private void StateChanged(object sender, VpnStateEventArgs e)
        {
            lock (_lockObject)
            {
                // With nothing chosen (including after Disconnect), or for events from other OS
                // users, the state is recorded and forwarded without filtering.
                if (!_vpnRetryQueue.IsEmpty && e.IsFromCurrentOsUser)
                {
                    switch (e.ConnectionState)
                    {
                        case VpnState.Disconnected:
                            // A Disconnected from an older attempt is dropped entirely: _lastState
                            // is not updated and no event is raised.
                            if (!IsCurrentConnectionAttempt(e.VpnStateGatewayInfo))
                            {
                                _log.Warn($"Got ignorable VpnState {e.ConnectionState} ({e.InternalStateName}): {e.VpnStateGatewayInfo}");
                                return;
                            }

                            // When a retry is queued this Disconnected is swallowed and the retry
                            // task emits Connecting instead; when no retry is possible the
                            // Disconnected is recorded and forwarded below.
                            if (TryReconnect(e))
                            {
                                return;
                            }

                            break;
                        case VpnState.Connected:
                            // Only a Connected for the attempt in Current marks the server as
                            // reached.
                            if (IsCurrentConnectionAttempt(e.VpnStateGatewayInfo))
                            {
                                _hasConnectedToThisServer = true;
                            }
                            break;
                    }
                }

                _lastState = e;
            }

            // Raised after the lock is released; the sender passed on is the service, not this
            // instance.
            OnStateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Monitor locks are re-entrant, so callers already holding _lockObject can use this;
        /// missing gateway info never matches.
        /// </summary>
        private bool IsCurrentConnectionAttempt(Option<VpnStateGatewayInfo> vpnStateGatewayInfo)
        {
            lock (_lockObject)
            {
                return vpnStateGatewayInfo.HasValue && vpnStateGatewayInfo.Value.IsSameConnectionAttempt(_vpnRetryQueue.Current);
            }
        }

        /// <summary>
        /// Returns true when a retry was queued. Example: connected to server A as attempt 5, then
        /// Disconnected for attempt 5, retry A as attempt 6; never reached A, MoveNext picks
        /// another server with the next id; with no server left the exception is caught and false
        /// comes back.
        /// </summary>
        private bool TryReconnect(VpnStateEventArgs e)
        {
            if (e.VpnStateGatewayInfo.HasValue)
            {
                _log.UiAction(new VpnUnknownDisconnect(e.VpnStateGatewayInfo.Value));
            }

            lock (_lockObject)
            {
                if (_hasConnectedToThisServer)
                {
                    // Same server, new id: events still arriving for the old attempt then fail
                    // IsCurrentConnectionAttempt.
                    _vpnRetryQueue.RegenerateConnectionAttemptId();
                }
                else
                {
                    try
                    {
                        _vpnRetryQueue.MoveNext();
                    }
                    catch (NoValidServersException)
                    {
                        _log.Error("Will not reconnect, because we got disconnect about currently chosen server, and we haven't successfully connected to it last time, and we are out of servers to cycle");
                        return false;
                    }
                }

                // Captured under the lock, so the queued retry targets this server even if the
                // queue moves on before it runs.
                var serverToReconnect = _vpnRetryQueue.Current;
                _vpnServiceTaskQueue
                    .Enqueue(async c =>
                    {
                        // A retry cancelled while queued neither connects nor changes _lastState.
                        if (c.IsCancellationRequested)
                        {
                            return;
                        }

                        // Synthesised as coming from the current OS user with no internal state
                        // name, and stored so a later gateway update republishes from it.
                        var state = new VpnStateEventArgs(VpnState.Connecting, true, serverToReconnect, null);
                        lock (_lockObject)
                        {
                            _lastState = state;
                        }

                        _log.Info($"Emulating Connecting state and trying to reconnect to {serverToReconnect.HostName}");
                        OnStateChanged?.Invoke(this, state);

                        try
                        {
                            // With CancellationToken.None, a retry that passed the check above is
                            // not stopped by ConnectInternal's own checks; a DomainException from
                            // the service is swallowed, so the queued task still completes.
                            await ConnectInternal(serverToReconnect, System.Threading.CancellationToken.None);
                        }
                        catch (DomainException)
                        {
                        }
                    })
                    .ContinueWith(_ => _log.Info("Reconnect was cancelled"), TaskContinuationOptions.OnlyOnCanceled);
            }

            // The caller returns right after this, so the triggering Disconnected is not
            // forwarded.
            _log.Info("Scheduled reconnect, will filter this disconnected state.");
            return true;
        }
    }
}
