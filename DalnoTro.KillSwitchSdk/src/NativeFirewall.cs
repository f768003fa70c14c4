/*
 * Declares the Cdecl, Unicode P/Invoke entry points of DalnoTro.Firewall.dll, resolved by file
 * name. This lets the copy KillSwitchManager preloads with LoadLibrary satisfy them.
 * KillSwitchManager calls Initialize before the status, block, unblock and re-block calls.
 */
using System;
using System.Runtime.InteropServices;

namespace DalnoTro.KillSwitchSdk
{
    internal static class NativeFirewall
    {
        /// <summary>
        /// Marshalled to native code as a function pointer, so the caller must keep the delegate
        /// instance alive while native code may invoke it.
        /// </summary>
        public delegate void Logger(string str);

        [DllImport("DalnoTro.Firewall.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsNonVpnTrafficBlocked();

        [DllImport("DalnoTro.Firewall.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ReBlockNonVpnTraffic();

        /// <summary>
        /// Returns 0 on success or a native code; count should match the array length, and
        /// KillSwitchManager passes allowedPort as 0.
        /// </summary>
        [DllImport("DalnoTro.Firewall.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int BlockNonVpnTraffic(string[] appToExcept, int count, int allowedPort, bool isLanAccessEnabled);

        [DllImport("DalnoTro.Firewall.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int StopBlockingTraffic();

        /// <summary>
        /// Each feature GUID goes by ref. The adapter strings come from KillSwitchManager's
        /// constructor and may be empty; failures reach managed code as SEHException.
        /// </summary>
        [DllImport("DalnoTro.Firewall.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Initialize(
            ref Guid fwGuid,
            string fwName,
            string fwDesc,
            ref Guid ksGuid,
            string ksName,
            string ksDesc,
            string ifaceDesc,
            ref Guid ikevGuid,
            string ikevName,
            string ikevDesc,
            string ikevIfaceDesc,
            ref Guid tunnelGuid,
            string tunnelName,
            string tunnelDesc,
            string tunnelIfaceName,
            ref Guid allAdaptersGuid,
            string allAdaptersName,
            string allAdaptersDesc,
            ref Guid noAdaptersGuid,
            string noAdaptersName,
            string noAdaptersDesc,
            Logger logger);
    }
}
