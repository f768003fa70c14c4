/*
 * Win32 kernel32 P/Invoke declarations for checking the current process's machine type.
 */
using System;
using System.Runtime.InteropServices;

namespace DalnoTro.OpenVPNNetworkSdk
{
    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets a caller read the Win32 error code after a false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool IsWow64Process2(IntPtr hProcess, out ushort pProcessMachine,
            out ushort pNativeMachine);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();
    }
}
