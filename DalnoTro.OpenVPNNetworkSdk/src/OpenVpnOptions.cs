using System;
using System.IO;

namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Represents options for <see cref="OpenVpnManager{T}"/>.
    /// </summary>
    public class OpenVpnOptions
    {
        /// <summary>
        /// Creates <see cref="OpenVpnOptions"/> with defined process name.
        /// </summary>
        /// <param name="openVpnServiceExitEventName">
        /// Event to send to openvpn.exe, the name should be identical with the one openvpn.exe was created with (usually: as argument: --exit-event {event}).
        /// </param>
        /// <param name="timesToRetry">Times to retry to connect.</param>
        /// <param name="serverPollTimeout">how long to wait for server response when connecting on VPN adapter (default: 15 seconds).</param>
        /// <param name="pluginPath">Path to OpenVPN plugin.</param>
        public OpenVpnOptions(string openVpnServiceExitEventName, int timesToRetry = 3, TimeSpan? serverPollTimeout = default,
            string pluginPath = null)
            : this("tapcalsatra", "TAP-CalsaTra Windows Adapter V9",
                   openVpnServiceExitEventName, timesToRetry, serverPollTimeout, true, null,
                   pluginPath: pluginPath)
        { }

        /// <summary>
        /// Creates <see cref="OpenVpnOptions"/> with all custom options.
        /// </summary>
        /// <param name="tapDriverHardwareId">HardwareID for driver.</param>
        /// <param name="tapAdapterDescription">FriendlyName for network adapter.</param>
        /// <param name="openVpnServiceExitEventName">
        /// Event to send to openvpn.exe, the name should be identical with the one openvpn.exe was created with (usually: as argument: --exit-event {event}).
        /// </param>
        /// <param name="timesToRetry">Times to retry to connect.</param>
        /// <param name="serverPollTimeout">how long to wait for server response when connecting on VPN adapter (default: 15 seconds).</param>
        /// <param name="passwordProtectedManagement">Switches management port to use password protection instead of other authentication measures.</param>
        /// <param name="executablePath">Path to OpenVPN binary.</param>
        /// <param name="pluginPath">Path to OpenVPN plugin.</param>
        public OpenVpnOptions(string tapDriverHardwareId, string tapAdapterDescription, string openVpnServiceExitEventName, int timesToRetry = 3,
            TimeSpan? serverPollTimeout = default, bool passwordProtectedManagement = true, string executablePath = null, string pluginPath = null)
        {
            // On an unsupported architecture the default path is null. ProcessName is then null as
            // well.
            ExecutablePath = executablePath ?? GetDefaultExecutablePath();
            // This value is fixed and not configurable, so the management interface always listens
            // on the loopback address.
            ManagementHost = "127.0.0.1"; // only allow localhost for management interface
            TapAdapterDescription = tapAdapterDescription ?? throw new ArgumentNullException(nameof(tapAdapterDescription));
            TapDriverHardwareId = tapDriverHardwareId ?? throw new ArgumentNullException(nameof(tapDriverHardwareId));
            OpenVpnServiceExitEventName = openVpnServiceExitEventName ?? throw new ArgumentNullException(nameof(openVpnServiceExitEventName));
            // Example: "C:\app\Resources\amd64\openvpn.exe" gives "openvpn".
            ProcessName = ExecutablePath != null ? Path.GetFileNameWithoutExtension(ExecutablePath) : null;
            UsePasswordProtectedManagement = passwordProtectedManagement;
            PluginPath = pluginPath;
            // The retry count is stored without range checks, so zero or negative values pass
            // through.
            TimesToRetry = timesToRetry;
            // A null timeout becomes 15 seconds. An explicit TimeSpan.Zero is kept as zero.
            ServerPollTimeout = serverPollTimeout ?? TimeSpan.FromSeconds(15);
        }

        /// <summary>
        /// OpenVPN process name.
        /// </summary>
        public string ProcessName { get; }

        /// <summary>
        /// OpenVPN executable path.
        /// </summary>
        public string ExecutablePath { get; }

        /// <summary>
        /// Management host. Currently restricted to only localhost.
        /// </summary>
        public string ManagementHost { get; }

        /// <summary>
        /// HardwareID for driver.
        /// </summary>
        public string TapDriverHardwareId { get; }

        /// <summary>
        /// FriendlyName for network adapter.
        /// </summary>
        public string TapAdapterDescription { get; }

        /// <summary>
        /// The path string to openvpn-plugin.dll, which is responsible for login authentication, authentication failed emission and more.
        /// Leave it <c>null</c> or empty to disable all measures related to plugin.
        /// </summary>
        public string PluginPath { get; set; }

        /// <summary>
        /// Event to send to openvpn.exe, the name should be identical with the one openvpn.exe was created with (usually: as argument: --exit-event {event}).
        /// </summary>
        public string OpenVpnServiceExitEventName { get; }

        /// <summary>
        /// Falg indicating whether to use password protection or not.
        /// </summary>
        public bool UsePasswordProtectedManagement { get; }

        /// <summary>
        /// Times to retry to connect.
        /// </summary>
        public int TimesToRetry { get; }

        /// <summary>
        /// How long to wait for server response when connecting on VPN adapter.
        /// </summary>
        public TimeSpan ServerPollTimeout { get; }

        /// <summary>
        /// Returns null instead of throwing when the architecture has no resource folder. Example:
        /// x64 gives BaseDirectory\Resources\amd64\openvpn.exe.
        /// </summary>
        internal static string GetDefaultExecutablePath()
        {
            if (PlatformCompatibility.TryGetDefaultFolderBasedOnArchitecture(out var folder))
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory!, "Resources", folder, "openvpn.exe");
            else return null;
        }
    }
}
