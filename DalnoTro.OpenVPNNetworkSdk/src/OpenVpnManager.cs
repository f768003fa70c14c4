using DalnoTro.OpenVPNNetworkSdk.Internal;
using DalnoTro.OpenVPNNetworkSdk.Internal.Management;
using DalnoTro.OpenVPNNetworkSdk.NetworkInterfaces;
using DalnoTro.Utils;
using System;

namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Main entry point to manage OpenVPN connections.
    /// </summary>
    /// <typeparam name="T">Tag type.</typeparam>
    public class OpenVpnManager<T> where T : class, IEquatable<T>
    {
        /// <summary>
        /// State change event: fired whenever OpenVpnManager status is changed.
        /// </summary>
        public event EventHandler<(OpenVpnState State, Option<T> TagFromConfig)> VpnStateChanged;

        /// <summary>
        /// Error occurred event.
        /// </summary>
        public event EventHandler<(OpenVpnErrorType Type, string Error, Option<T> TagFromConfig)> ErrorOccurred;

        /// <summary>
        /// The driver owns the OpenVPN process and raises the state and error events that are
        /// forwarded below.
        /// </summary>
        private readonly OpenVpnDriver<T> _openVpnDriver;
        private readonly TaskQueue _taskQueue;
        private readonly TapAdapter _tapAdapter;

        /// <summary>
        /// Constructs the manager with its management interface client over TCP.
        /// </summary>
        /// <param name="openVpnOptions">OpenVPN options.</param>
        /// <param name="logAction">Optional log action.</param>
        /// <param name="logErrorAction">Optional error log action.</param>
        public OpenVpnManager(OpenVpnOptions openVpnOptions, Action<string> logAction = null, Action<string, Exception> logErrorAction = null)
            : this(openVpnOptions, new ResilientTcpManagementClient(new TcpManagementClient(), logAction), logAction, logErrorAction)
        { }

        internal OpenVpnManager(OpenVpnOptions openVpnOptions, IManagementStream managementStream,
            Action<string> logAction = null, Action<string, Exception> logErrorAction = null)
        {
            // No-op delegates replace null loggers, so the adapter and driver can call them
            // without null checks.
            logAction = logAction ?? new Action<string>(_ => { });
            logErrorAction = logErrorAction ?? new Action<string, Exception>((s, ex) => { });

            // The adapter must exist before the driver, because the driver receives it in its
            // constructor.
            _tapAdapter = new TapAdapter(logAction, logErrorAction, openVpnOptions.TapDriverHardwareId, openVpnOptions.TapAdapterDescription);
            _openVpnDriver = new OpenVpnDriver<T>(managementStream, openVpnOptions, _tapAdapter, logAction, logErrorAction);
            // The driver's events are re-raised with the same sender, so subscribers see the
            // driver as sender, not this manager.
            _openVpnDriver.StateChanged += (object sender, (OpenVpnState state, Option<T> maybeTag) args) => {
                VpnStateChanged?.Invoke(sender, args);
            };

            // The OpenVpnError object is flattened into a tuple of type and message for the public
            // event.
            _openVpnDriver.ErrorOccurred += (object sender, (OpenVpnError error, Option<T> maybeTag) args) => {
                ErrorOccurred?.Invoke(sender, (args.error.ErrorType, args.error.ErrorMessage, args.maybeTag));
            };

            // All connect work runs through this queue, so a new Connect is serialized after the
            // previous one and Disconnect can cancel it.
            _taskQueue = new TaskQueue();
        }

        /// <summary>
        /// Connects to the OpenVPN service with given config. If a connection already established, schedules a process to disconnect from existing connection and then connect with given config.
        /// </summary>
        /// <param name="connectionConfig">connection config.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="connectionConfig"/> is null.</exception>
        public void Connect(OpenVpnConnectionConfig<T> connectionConfig)
        {
            if (connectionConfig == null) throw new ArgumentNullException(nameof(connectionConfig));

            // On an unsupported architecture nothing is queued. An error is raised first, then a
            // Disconnected state, both on the caller's thread.
            if (!IsSupportedArchitecture())
            {
                ErrorOccurred?.Invoke(this, (
                    OpenVpnErrorType.UnsupportedArchitecture,
                    GetSupportedArchitecturesMessage(),
                    connectionConfig.Tag.ToOption()
                ));

                VpnStateChanged?.Invoke(this, (new OpenVpnState(OpenVpnState.State.Disconnected), connectionConfig.Tag.ToOption()));
                return;
            }

            // The connect runs later on the queue. Exceptions from the driver do not reach the
            // Connect caller.
            _taskQueue.Enqueue(async cancellationToken =>
            {
                await _openVpnDriver.ConnectToNewOpenVpnProcess(connectionConfig, cancellationToken);
            });
        }

        /// <summary>
        /// Schedules a process to disconnect currently used OpenVPN connection. In case the connection is in progress, it would be cancelled.
        /// This could lead to situations when <see cref="VpnStateChanged"/> event is emitted, saying Connected state, but then Disconnected state follows.
        /// This could happen if disconnect would be issued too close to connection process.
        /// </summary>
        public void Disconnect()
        {
            // Disconnect works only by cancelling queued and running tasks. A connect that has
            // just completed may still report Connected before Disconnected.
            _taskQueue.CancelAll();
        }

        /// <summary>
        /// Gets current connection's status.
        /// </summary>
        /// <returns>tuple containing current connection state and tag from openvpn connection associated to the state provided in <see cref="Connect(OpenVpnConnectionConfig{T})"/>.</returns>
        public (OpenVpnState State, Option<T> Tag) GetCurrentConnection() => _openVpnDriver.GetCurrentConnection();

        /// <summary>
        /// Ensures that tap-driver is present in the system.
        /// </summary>
        /// <param name="driversRootPath">root path holding Devcon and driver to be installed. Would use DLL folder by default.</param>
        public void EnsureTapAdapter(string driversRootPath = null)
            => _tapAdapter.Ensure(driversRootPath);

        /// <summary>
        /// Uninstalls tap-driver from the system.
        /// </summary>
        /// <param name="driversRootPath">root path holding Devcon and driver to be uninstalled. Would use DLL folder by default.</param>
        public void UninstallTapAdapter(string driversRootPath = null)
            => _tapAdapter.Uninstall(driversRootPath);

        /// <summary>
        /// Checks if architecture is supported for this SDK to run on.
        /// </summary>
        /// <returns>True if architecture is supported, false otherwise.</returns>
        public static bool IsSupportedArchitecture() => PlatformCompatibility.IsSupportedArchitecture();

        /// <summary>
        /// Example output: "Unsupported processor architecture. Supported: X64,Arm64."
        /// </summary>
        private string GetSupportedArchitecturesMessage() => $"Unsupported processor architecture. Supported: {string.Join(",", PlatformCompatibility.SupportedArchitectures())}.";
    }
}
