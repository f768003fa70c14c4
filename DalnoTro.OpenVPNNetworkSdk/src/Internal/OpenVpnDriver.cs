/*
 * Runs an OpenVPN connection and turns what the management interface reports into state and error
 * events carrying the caller's connection tag. A connect kills old processes and removes their
 * routes, writes a config, starts a process, attaches the management interface and loops on its
 * messages until the loop ends or the token cancels. The finally block then disconnects, or, if an
 * error message started a TAP repair during that attempt, waits for the repair and runs the same
 * connect again. Exclusive split-tunnel routes of the last connect are kept so the next cleanup
 * can delete them.
 */
using DalnoTro.OpenVPNNetworkSdk.Internal.Management;
using DalnoTro.OpenVPNNetworkSdk.NetworkInterfaces;
using DalnoTro.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.OpenVPNNetworkSdk.Internal
{
    internal class OpenVpnDriver<T> where T: class, IEquatable<T>
    {
        private readonly ManagementInterfaceDriver _managementInterfaceDriver;
        private readonly OpenVpnProcessHarness _openVpnProcessHarness;
        private readonly TapAdapter _tapAdapter;
        private readonly Action<string> _logAction;
        private readonly Action<string, Exception> _logErrorAction;
        private readonly ManagementPortGenerator _managementPortGenerator;
        private readonly OpenVpnOptions _openVpnOptions;
        private Option<T> _currentConnectionTag;
        /// <summary>
        /// Set by the first missing-adapter error and cleared only by the public connect.
        /// </summary>
        private bool _isTapFixAttempted;
        /// <summary>
        /// Non-null from the start of a TAP repair until the connect's finally block takes it. Its
        /// presence is what turns a finished attempt into a retry.
        /// </summary>
        private TaskCompletionSource<bool> _repairingTapTask;
        /// <summary>
        /// Exclusive routes of the last connect, kept because their net_gateway routes sit outside
        /// the tunnel and cleanup deletes them. Inclusive routes are not stored.
        /// </summary>
        private IReadOnlyCollection<(IPAddress Address, byte NetMaskLength)> _lastExclusiveSplitTunnelRoutes = Array.Empty<(IPAddress Address, byte NetMaskLength)>();

        public OpenVpnDriver(IManagementStream managementStream, OpenVpnOptions openVpnOptions, TapAdapter tapAdapter, Action<string> logAction, Action<string, Exception> logErrorAction)
        {
            _openVpnOptions = openVpnOptions;
            _tapAdapter = tapAdapter;
            _logAction = logAction;
            _logErrorAction = logErrorAction;
            _managementPortGenerator = new ManagementPortGenerator();
            _managementInterfaceDriver = new ManagementInterfaceDriver(managementStream, logAction, logErrorAction);
            _openVpnProcessHarness = new OpenVpnProcessHarness(openVpnOptions, logAction, logErrorAction);

            _managementInterfaceDriver.VpnStateMessageReceived += HandleStateChange;
            _managementInterfaceDriver.ErrorMessageReceived += HandleErrorMessage;
        }

        private OpenVpnState State { get; set; }= new OpenVpnState(OpenVpnState.State.Disconnected, OpenVpnConnectionState.Disconnected.ToString());

        public event EventHandler<(OpenVpnState State, Option<T> Tag)> StateChanged;

        public event EventHandler<(OpenVpnError Error, Option<T> Tag)> ErrorOccurred;

        public (OpenVpnState State, Option<T> Tag) GetCurrentConnection() => (State, _currentConnectionTag);

        public async Task ConnectToNewOpenVpnProcess(OpenVpnConnectionConfig<T> config, CancellationToken cancellationToken)
        {
            _logAction($"OpenVpnDriver starting ConnectToOpenVpnProcess. Tag {config.Tag}");
            // Resetting the flag here, and not in the internal method, lets the retry after a TAP
            // repair still see it set.
            _isTapFixAttempted = false;
            await ConnectToNewOpenVpnProcessInternal(config, cancellationToken);
        }

        private async Task ConnectToNewOpenVpnProcessInternal(OpenVpnConnectionConfig<T> config, CancellationToken cancellationToken)
        {
            try
            {
                // Stored before any event is raised, so Connecting and every later event of this
                // attempt carry the new tag.
                _currentConnectionTag = config.Tag.ToOption();

                ChangeState(OpenVpnConnectionState.Connecting);

                // The token is checked only after this cleanup, so old processes and routes are
                // removed even for an already cancelled connect.
                _openVpnProcessHarness.KillAllOpenVpnProcesses();
                CleanUpPreviousProcessRoutes();
                cancellationToken.ThrowIfCancellationRequested();

                // With protected management on, each attempt gets a fresh 32-hex-digit password.
                // Otherwise null goes to both the process and the management connection.
                string managementPassword = _openVpnOptions.UsePasswordProtectedManagement
                    ? Guid.NewGuid().ToString("N")
                    : null;

                var splitTunnelRoutes = config.SplitTunnelMode == SplitTunnelMode.Inclusive && config.SplitTunnelRoutes.Any()? 
                    config.SplitTunnelRoutes.Concat(CreateRoutesFor(config.DnsHost, config.AlternativeDnsHost)) : config.SplitTunnelRoutes;
                // Recorded before the process starts, so the disconnect in finally also removes
                // routes of a connect that fails later.
                _lastExclusiveSplitTunnelRoutes = config.SplitTunnelMode == SplitTunnelMode.Exclusive ? config.SplitTunnelRoutes.ToArray() : Array.Empty<(IPAddress Address, byte NetMaskLength)>();
                string configContent = ConfigTemplate.CreateConfigContent(config.HostName, config.Protocol, config.Ports, config.DnsHost, config.AlternativeDnsHost, config.SplitTunnelMode, splitTunnelRoutes, config.IsNonVpnDnsBlocked);

                // create process and run it
                await _openVpnProcessHarness.StartNewProcess(_managementPortGenerator, managementPassword, configContent, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // connect management interface
                await _managementInterfaceDriver
                    .ConnectToOpenVpnProcess(_openVpnOptions.ManagementHost, managementPassword, _managementPortGenerator, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // start management loop
                await _managementInterfaceDriver
                    .LoopCommunicationMessages(config.Username, config.Password, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                _logAction("Connection cancelled (disconnect requested)");
            }
            catch (Exception e)
            {
                _logErrorAction("OpenVpnDriver. Unexpected error.", e);
                ErrorOccurred?.Invoke(this, (new OpenVpnError(OpenVpnErrorType.Other, e.Message), config.Tag.ToOption()));
            }
            finally
            {
                // A TAP repair started for this attempt means the failure came from a missing
                // adapter; the connect is retried after the repair instead of disconnecting. The
                // field is taken and cleared here, so a repair that already ended still counts.
                var repairingTask = _repairingTapTask?.Task;
                _repairingTapTask = null;
                if (repairingTask != null)
                {
                    await repairingTask;
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // The retry keeps _isTapFixAttempted set, so a second missing adapter is
                        // reported, not repaired again. Within one public connect this recursion
                        // is therefore at most one level deep.
                        await ConnectToNewOpenVpnProcessInternal(config, cancellationToken);
                    }
                    else
                    {
                        // A connect cancelled during the repair is not retried, so it ends here.
                        Disconnect();
                    }
                }
                else
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Gives the process a bounded wait to exit on its own before announcing Disconnected, then
        /// kills any remaining OpenVPN process and removes its routes.
        /// </summary>
        private void Disconnect()
        {
            _logAction("Waiting OpenVPN Process to Exit");
            _openVpnProcessHarness.WaitTillProcessExits(5000);
            _logAction("Sending Disconnected state and killing all OpenVPN processes");
            ChangeState(OpenVpnConnectionState.Disconnected);
            _openVpnProcessHarness.KillAllOpenVpnProcesses();
            CleanUpPreviousProcessRoutes();
        }

        private void CleanUpPreviousProcessRoutes()
        {
            // Uses the gateway and server endpoint recorded by the harness for the last process.
            // All three values are cleared afterwards so a later cleanup does not act on that
            // process again.
            StaleRouteCleaner.DeleteRoutesVia(_openVpnProcessHarness.LastRouteGateway, OwnedRoutesForCleanup(), _logAction, _logErrorAction);
            _openVpnProcessHarness.ClearLastRouteGateway();
            _openVpnProcessHarness.ClearLastServerEndpoint();
            _lastExclusiveSplitTunnelRoutes = Array.Empty<(IPAddress Address, byte NetMaskLength)>();
        }

        private IEnumerable<(IPAddress Address, byte NetMaskLength)> OwnedRoutesForCleanup()
        {
            // The server endpoint is added only alongside exclusive routes.
            if (_lastExclusiveSplitTunnelRoutes.Count == 0)
            {
                return _lastExclusiveSplitTunnelRoutes;
            }

            var serverEndpoint = _openVpnProcessHarness.LastServerEndpoint;
            // The server address becomes a /32 host route. Append returns a new sequence and
            // leaves the stored array unchanged.
            return serverEndpoint != null? _lastExclusiveSplitTunnelRoutes.Append((serverEndpoint, (byte)32)) : _lastExclusiveSplitTunnelRoutes;
        }

        private void HandleStateChange(object sender, EventArgs<OpenVpnConnectionState> e)
        {
            ChangeState(e.Value);
        }

        private void HandleErrorMessage(object sender, EventArgs<OpenVpnError> e)
        {
            // Only the first missing-adapter error of a public connect starts a repair, and the
            // source is created before StartTapRepairAsync so that method can capture it. Every
            // other error, including a repeated missing adapter, is forwarded with the current
            // tag.
            if (e.Value.ErrorType == OpenVpnErrorType.NoTapAdapterFound && !_isTapFixAttempted)
            {
                _repairingTapTask = new TaskCompletionSource<bool>();
                _isTapFixAttempted = true;
                StartTapRepairAsync();
            }
            else
            {
                ErrorOccurred?.Invoke(this, (e.Value, _currentConnectionTag));
            }
        }

        private void StartTapRepairAsync()
        {
            // The continuation runs whether Ensure succeeds or fails, so a waiting connect is
            // always released. It completes the source of this repair and leaves the field to the
            // connect's finally. The null passed to Ensure is kept as it is.
            var repairingTapTask = _repairingTapTask;
            Task.Run(() => _tapAdapter.Ensure(null))
                .ContinueWith(t => repairingTapTask.TrySetResult(true));
        }

        /// <summary>
        /// Map runs before State is assigned, so an unknown state throws, leaving the previous
        /// State in place and raising no event.
        /// </summary>
        private void ChangeState(OpenVpnConnectionState vpnConnectionState)
        {
            State = new OpenVpnState(Map(vpnConnectionState), vpnConnectionState.ToString());
            StateChanged?.Invoke(this, (State, _currentConnectionTag));
        }

        private OpenVpnState.State Map(OpenVpnConnectionState state)
        {
            switch (state)
            {
                case OpenVpnConnectionState.Disconnected:
                case OpenVpnConnectionState.Disconnecting:
                    return OpenVpnState.State.Disconnected;
                case OpenVpnConnectionState.Connected:
                    return OpenVpnState.State.Connected;
                case OpenVpnConnectionState.Connecting:
                case OpenVpnConnectionState.Waiting:
                case OpenVpnConnectionState.Auth:
                case OpenVpnConnectionState.GetConfig:
                case OpenVpnConnectionState.AssignIp:
                    return OpenVpnState.State.Connecting;
                default:
                    throw new NotImplementedException($"Failed to map unknown state: {state}");
            }
        }

        private static IEnumerable<(IPAddress Address, byte NetMaskLength)> CreateRoutesFor(params IPAddress[] ips) =>
            ips.Where(ip => !IPAddress.Any.Equals(ip)).Select(ip => (ip, (byte)32));
    }
}
