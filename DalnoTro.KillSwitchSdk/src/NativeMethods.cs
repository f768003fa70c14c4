/*
 * Imports Win32 LoadLibrary so the firewall DLL can be preloaded from an explicit path.
 */
using System;
using System.Runtime.InteropServices;

namespace DalnoTro.KillSwitchSdk
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadLibrary(string dllToLoad);
    }
}
