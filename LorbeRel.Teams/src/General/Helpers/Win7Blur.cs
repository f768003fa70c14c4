/*
 * Turns on DWM blur behind a window when desktop composition is enabled. A disabled composition or
 * any failure is reported through the supplied log action instead of being thrown.
 */
using System;
using System.Runtime.InteropServices;

namespace LorbeRel.Teams.General.Helpers
{
    internal static class Win7Blur
    {
        public static void Enable(IntPtr windowHandle, Action<string, Exception> logAction)
        {
            try
            {
                if (!NativeMethods.DwmIsCompositionEnabled())
                {
                    logAction("DwmIsCompositionEnabled is False, Win7 Blur won't be enabled", null);
                    return;
                }
                var bb = new NativeMethods.DwmBlurBehind { FEnable = true, DwFlags = NativeMethods.DwmBbEnable };
                NativeMethods.DwmEnableBlurBehindWindow(windowHandle, ref bb);
            }
            catch (Exception ex)
            {
                logAction("Exception while enabling Win7Blur", ex);
            }
        }

        private static class NativeMethods
        {
            internal const int DwmBbEnable = 0x00000001;

            /// <summary>
            /// PreserveSig = false makes a failing HRESULT surface as an exception, which the catch
            /// in Enable logs.
            /// </summary>
            [DllImport("dwmapi.dll", PreserveSig = false)]
            internal static extern void DwmEnableBlurBehindWindow(IntPtr hwnd, ref DwmBlurBehind blurBehind);

            [DllImport("dwmapi.dll", PreserveSig = false)]
            internal static extern bool DwmIsCompositionEnabled();

            /// <summary>
            /// Passed by reference to the native call. Setting DwFlags to DwmBbEnable tells the
            /// call that only FEnable is to be applied.
            /// </summary>
            internal struct DwmBlurBehind
            {
                public int DwFlags;
                public bool FEnable;
                public IntPtr HRgnBlur;
                public bool FTransitionOnMaximized;
            }
        }
    }
}
