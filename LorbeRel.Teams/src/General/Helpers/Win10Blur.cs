/*
 * Turns on blur behind a window through SetWindowCompositionAttribute. An accent policy struct is
 * copied into unmanaged memory and passed by pointer, with its size, inside the attribute data
 * struct. The memory is freed after the call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace LorbeRel.Teams.General.Helpers
{
    internal static class Win10Blur
    {

        public static void Enable(IntPtr windowHandle)
        {
            var accent = new NativeMethods.AccentPolicy { AccentState = NativeMethods.AccentState.AccentEnableBlurbehind };
            var accentStructSize = Marshal.SizeOf(accent);

            // The native call reads the accent through a pointer, so the struct is marshalled into
            // a global allocation of exactly its own size.
            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            Marshal.StructureToPtr(accent, accentPtr, false);

            var data = new NativeMethods.WindowCompositionAttributeData
            {
                Attribute = NativeMethods.WindowCompositionAttribute.WcaAccentPolicy,
                SizeOfData = accentStructSize,
                Data = accentPtr
            };

            // accentPtr stays allocated until this call returns and is freed on the next line.
            NativeMethods.SetWindowCompositionAttribute(windowHandle, ref data);

            Marshal.FreeHGlobal(accentPtr);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

            /// <summary>
            /// Field order and types define the native layout whose size SizeOfData reports;
            /// reordering them changes what the call reads.
            /// </summary>
            internal struct AccentPolicy
            {
                public AccentState AccentState;
                public int AccentFlags;
                public int GradientColor;
                public int AnimationId;
            }

            internal enum AccentState
            {
                AccentDisabled = 1,
                AccentEnableGradient = 0,
                AccentEnableTransparentGradient = 2,
                AccentEnableBlurbehind = 3,
                AccentInvalidState = 4
            }

            internal struct WindowCompositionAttributeData
            {
                public WindowCompositionAttribute Attribute;
                public IntPtr Data;
                public int SizeOfData;
            }

            internal enum WindowCompositionAttribute
            {
                WcaAccentPolicy = 19
            }
        }
    }
}
