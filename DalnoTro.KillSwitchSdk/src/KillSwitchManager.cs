/*
 * Controls a native kill switch that blocks traffic outside the VPN, with per-application
 * exceptions and optional LAN access. Every public call first runs Initialize. On the first
 * success, Initialize preloads DalnoTro.Firewall.dll and registers six feature identities and the
 * adapter names, once per instance. BlockNonVpnTraffic hooks NetworkChanges.AdapterUp to a native
 * re-block and then tries the block up to five times. StopBlockingTraffic unhooks that handler
 * before it unblocks. Native failures surface to callers as FirewallException.
 */
using DalnoTro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace DalnoTro.KillSwitchSdk
{
    public class KillSwitchManager
    {
        private readonly string _tunnelAdapterName;
        private readonly NativeFirewall.Logger _logger;
        private readonly NetworkChanges _networkChanges;
        private readonly string _tapAdapterName;
        private readonly string _miniPortAdapterName;
        /// <summary>
        /// Set only after native Initialize returns, so a failed attempt is tried again on the next
        /// public call.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Used only to serialize re-block calls, which come from network change events that may
        /// overlap.
        /// </summary>
        private readonly object _key = new object();

        /// <summary>
        /// readonly fixes only the object reference; the Guid field inside stays writable, which is
        /// what lets Initialize pass it by ref. The five kill switch identities share one name and
        /// differ in GUID and description.
        /// </summary>
        private readonly FeatureIdentity firewallIdentity = new FeatureIdentity(
            new Guid("{4AF77B59-379C-4BF7-AA8F-E5A55CF75526}"),
            "CalsaTra firewall",
            "Provides advanced security features");

        private readonly FeatureIdentity killSwitchWithTapIdentity = new FeatureIdentity(
            new Guid("{F0BF39C6-3107-4E0B-8DD6-46CA2E0D27ED}"),
            "KillSwitch provider",
            "KillSwitch provider(with OVpn)");

        private readonly FeatureIdentity killSwitchWithIkevIdentity = new FeatureIdentity(
            new Guid("{E940DBAF-2126-48B1-9111-02238CFDB8E2}"),
            "KillSwitch provider",
            "KillSwitch provider(with OVpn and IKEV)");

        private readonly FeatureIdentity killSwitchWithTunnelIdentity = new FeatureIdentity(
            new Guid("{F3BE0B3F-3761-48F0-ABF5-4057E978F51E}"),
            "KillSwitch provider",
            "KillSwitch provider(with OVpn and ValsaLia)");

        private readonly FeatureIdentity killSwitchWithAllAdaptersIdentity = new FeatureIdentity(
            new Guid("{9941F3C1-8EA3-4C45-B6E0-4A0467FECA52}"),
            "KillSwitch provider",
            "KillSwitch provider(with all protocols)");

        private readonly FeatureIdentity killSwitchWithoutAdaptersIdentity = new FeatureIdentity(
            new Guid("{02260A7B-F80B-4B34-9986-0260D5842764}"),
            "KillSwitch provider",
            "KillSwitch provider(without protocols)");

        /// <summary>
        /// Requires at least one non-blank adapter name, so (null, "", "tun") is accepted and
        /// (null, " ", null) throws. Null names become empty strings, and a null logger becomes a
        /// no-op. The wrapped native Logger is kept in a field, which keeps it alive for as long as
        /// native code may call it.
        /// </summary>
        public KillSwitchManager(string tapAdapterName, string miniPortAdapterName, string tunnelAdapterName, Action<string> logger)
        {
            if (string.IsNullOrWhiteSpace(tapAdapterName) && string.IsNullOrWhiteSpace(miniPortAdapterName) && string.IsNullOrWhiteSpace(tunnelAdapterName))
            {
                throw new ArgumentException("At least one of adapters names" +
                    "(tapAdapterName or miniPortAdapterName) should be provided.", "tapAdapterName/miniPortAdapterName/tunnelAdapterName");
            }

            _tunnelAdapterName = tunnelAdapterName ?? string.Empty;
            _miniPortAdapterName = miniPortAdapterName ?? string.Empty;
            _logger = new NativeFirewall.Logger(logger ?? (_ => { }));

            // The miniport name is matched against adapter descriptions and the tunnel name
            // against interface names; the tap name is not watched.
            _networkChanges = new NetworkChanges(logger ?? (_ => { }), _miniPortAdapterName, _tunnelAdapterName);
            _tapAdapterName = tapAdapterName ?? string.Empty;
        }

        /// <summary>
        /// Initializes if needed, then returns the native status directly.
        /// </summary>
        public bool IsNonVpnTrafficBlocked()
        {
            Initialize();
            return NativeFirewall.IsNonVpnTrafficBlocked();
        }

        /// <summary>
        /// appToExcept must not be null because its ToArray and Count are read. An SEHException
        /// from the native call is rethrown at once, not retried.
        /// </summary>
        public void BlockNonVpnTraffic(List<string> appToExcept, bool isLanAccessEnabled = false)
        {
            var attempt = 0;
            Initialize();

            // Removing before adding keeps exactly one subscription however many times blocking is
            // requested.
            _networkChanges.AdapterUp -= ReBlockNonVpnTraffic;
            _networkChanges.AdapterUp += ReBlockNonVpnTraffic;

            int errorCode;
            // The loop ends when a code is 0, RET_SAMESTATUS or RET_ISLOCKED, or after the fifth
            // attempt. Example: codes 5, 5, 5, 5, 5 give five attempts, and then a
            // FirewallException with code 5.
            do
            {
                _logger($"Disabling internet for the {attempt + 1} time.");
                try
                {
                    errorCode = NativeFirewall.BlockNonVpnTraffic(appToExcept.ToArray(), appToExcept.Count, 0, isLanAccessEnabled);
                }
                catch (SEHException e)
                {
                    errorCode = e.ErrorCode;
                    _logger($"BlockNonVpnTraffic failed. Error code: {errorCode}. Error message: {e}");
                    throw GetExceptionByNativeCode(errorCode, e);
                }
                attempt++;
            } while (ErrorCodeMeansError(errorCode) && attempt < 5);

            // Reached with a real error only after all five attempts have failed; the two
            // eReturnValues codes return normally.
            if (ErrorCodeMeansError(errorCode))
            {
                _logger("Failed to disable internet without VPN. Error code: " + errorCode);
                throw GetExceptionByNativeCode(errorCode);
            }
        }

        /// <summary>
        /// Unhooks first, so an adapter event cannot apply the block again after unblocking. It
        /// makes a single attempt and treats every non-zero code as a failure, including both
        /// eReturnValues codes.
        /// </summary>
        public void StopBlockingTraffic()
        {
            Initialize();

            _networkChanges.AdapterUp -= ReBlockNonVpnTraffic;

            int errorCode;
            try
            {
                errorCode = NativeFirewall.StopBlockingTraffic();
            }
            catch (SEHException e)
            {
                errorCode = e.ErrorCode;
                _logger($"StopBlockingTraffic failed. Error code: {errorCode}. Error message: {e}");
                throw GetExceptionByNativeCode(errorCode, e);
            }

            if (errorCode != 0)
            {
                _logger($"Error occured while enabling internet. Error code: {errorCode}");
                throw GetExceptionByNativeCode(errorCode);
            }
        }

        /// <summary>
        /// Only 0 and the two eReturnValues codes count as success.
        /// </summary>
        private static bool ErrorCodeMeansError(int code)
        {
            return code != 0
                   && code != (int)eReturnValues.RET_SAMESTATUS
                   && code != (int)eReturnValues.RET_ISLOCKED;
        }

        /// <summary>
        /// With no inner exception given, Win32Exception(code) supplies the system message for that
        /// code as the inner cause.
        /// </summary>
        private static FirewallException GetExceptionByNativeCode(int code, Exception ex = null)
        {
            return new FirewallException($"Firewall crashed. Code: {code}", ex ?? new Win32Exception(code));
        }

        /// <summary>
        /// Runs on the NetworkChanges callback. Exceptions are logged and not rethrown, so a failed
        /// re-block never propagates into the network event. The lock stops overlapping events from
        /// entering the native re-block at the same time.
        /// </summary>
        private void ReBlockNonVpnTraffic(object sender, EventArgs e)
        {
            try
            {
                lock (_key)
                {
                    _logger($"Adapter [{_miniPortAdapterName} or {_tunnelAdapterName}] is up.");
                    NativeFirewall.ReBlockNonVpnTraffic();
                }
            }
            catch (Exception ex)
            {
                _logger($"Error occured while re-blocking internet. Error: {ex}");
            }
        }

        /// <summary>
        /// If loading or native Initialize throws, _initialized stays false and the next public
        /// call starts over. A native fault arrives as SEHException and a missing DLL as
        /// DllNotFoundException; both are rethrown as FirewallException. A load failure from
        /// LoadNativeLibrary propagates unchanged.
        /// </summary>
        private void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            LoadNativeLibrary();

            try
            {
                NativeFirewall.Initialize(
                    fwGuid: ref firewallIdentity.Guid,
                    fwName: firewallIdentity.Name,
                    fwDesc: firewallIdentity.Description,
                    ksGuid: ref killSwitchWithTapIdentity.Guid,
                    ksName: killSwitchWithTapIdentity.Name,
                    ksDesc: killSwitchWithTapIdentity.Description,
                    ifaceDesc: _tapAdapterName,
                    ikevGuid: ref killSwitchWithIkevIdentity.Guid,
                    ikevName: killSwitchWithIkevIdentity.Name,
                    ikevDesc: killSwitchWithIkevIdentity.Description,
                    ikevIfaceDesc: _miniPortAdapterName,
                    tunnelGuid: ref killSwitchWithTunnelIdentity.Guid,
                    tunnelName: killSwitchWithTunnelIdentity.Name,
                    tunnelDesc: killSwitchWithTunnelIdentity.Description,
                    tunnelIfaceName: _tunnelAdapterName,
                    allAdaptersGuid: ref killSwitchWithAllAdaptersIdentity.Guid,
                    allAdaptersName: killSwitchWithAllAdaptersIdentity.Name,
                    allAdaptersDesc: killSwitchWithAllAdaptersIdentity.Description,
                    noAdaptersGuid: ref killSwitchWithoutAdaptersIdentity.Guid,
                    noAdaptersName: killSwitchWithoutAdaptersIdentity.Name,
                    noAdaptersDesc: killSwitchWithoutAdaptersIdentity.Description,
                    logger: _logger);
                _initialized = true;
            }
            catch (SEHException e)
            {
                _logger($"Initialize failed. Error code: {e.ErrorCode}. Error message: {e}");
                throw GetExceptionByNativeCode(e.ErrorCode, e);
            }
            catch (DllNotFoundException e)
            {
                _logger($"Initialize failed with DllNotFoundException: Error message: {e.Message}");
                throw new FirewallException(e.Message, e);
            }
        }
        
        /// <summary>
        /// Tries the application base directory first, then base\runtimes\&lt;rid&gt;\native; on
        /// x64 the second path ends in runtimes\win-x64\native\DalnoTro.Firewall.dll. A loaded
        /// module stays loaded, so the DllImport calls that name the same file bind to it.
        /// </summary>
        private void LoadNativeLibrary()
        {
            var sdkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalnoTro.Firewall.dll");

            _logger("Trying to load native library from path: " + sdkPath);
            var address = NativeMethods.LoadLibrary(sdkPath);

            if (address != IntPtr.Zero)
            {
                return;
            }
            
            sdkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, 
                GetDllRuntimePath(), "DalnoTro.Firewall.dll");
            _logger("Trying to load native library from path: " + sdkPath);
            address = NativeMethods.LoadLibrary(sdkPath);
            
            if (address != IntPtr.Zero)
            {
                return;
            }
            
            // Reflects the second LoadLibrary call only, and is readable because LoadLibrary is
            // imported with SetLastError = true.
            var errorCode = Marshal.GetLastWin32Error();
            throw new FirewallException($"Failed to load {sdkPath}. Error code: {errorCode}");
        }

        /// <summary>
        /// Uses the process architecture, not the OS architecture, so an x86 process on 64-bit
        /// Windows gets runtimes\win-x86\native.
        /// </summary>
        private string GetDllRuntimePath()
        {
            var processArchitecture = RuntimeInformation.ProcessArchitecture;
            
            switch (processArchitecture)
            {
                case Architecture.X64:
                    return @"runtimes\win-x64\native";
                case Architecture.Arm64:
                    return @"runtimes\win-arm64\native";
                case Architecture.X86:
                    return @"runtimes\win-x86\native";
                default:
                    throw new FirewallException($"Only x86, x64 and arm64 architectures are supported, " +
                                                $"but found {processArchitecture}");
            }
        }
    }

    /// <summary>
    /// Native return codes that ErrorCodeMeansError treats as non-errors alongside 0;
    /// StopBlockingTraffic still throws on them.
    /// </summary>
    enum eReturnValues
    {
        RET_SAMESTATUS = 901,

        RET_ISLOCKED = 902,
    }
}
