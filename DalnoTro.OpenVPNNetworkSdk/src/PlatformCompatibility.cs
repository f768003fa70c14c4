using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using DalnoTro.OpenVPNNetworkSdk.Exceptions;

namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Class exposed to manipulate and get information about platform.
    /// </summary>
    public static class PlatformCompatibility
    {
        // Exceeds scope of IsWow64Process2 docs https://msdn.microsoft.com/en-us/library/windows/desktop/hh448522(v=vs.85).aspx
        private const ushort IMAGE_FILE_MACHINE_I386 = 0x014c;  // Intel 386.
        /// <summary>
        /// These are PE machine codes as returned by IsWow64Process2 and mapped below. The registry
        /// fallback also translates to them.
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_AMD64 = 0x8664; // AMD64 (K8).
        private const ushort IMAGE_FILE_MACHINE_ARMNT = 0x01c4; // ARM Thumb-2 Little-Endian
        private const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64; // ARM64 little endian

        /// <summary>
        /// Returns folder name based on current architecture (as an example used in Resource folder).
        /// </summary>
        /// <returns>resource folder name.</returns>
        public static string GetDefaultFolderBasedOnArchitecture()
        {
            // NB! SDK works based on running process' architecture, not OS architecture.
            return GetProcessorArchitecture() switch
            {
                Architecture.X64 => "amd64",
                Architecture.Arm64 => "arm64",
                var x => throw new PlatformNotSupportedOpenVpnSdkException($"Not supported architecture: {x}"),
            };
        }

        /// <summary>
        /// Tries to get the folder name. Failure means that the process' architecture is not supported.
        /// </summary>
        /// <param name="folderName">resource folder name, or null on failure.</param>
        /// <returns>true if success, false otherwise.</returns>
        public static bool TryGetDefaultFolderBasedOnArchitecture(out string folderName)
        {
            // Any failure, including unknown machine codes, is turned into false with a null
            // folder.
            try
            {
                folderName = GetDefaultFolderBasedOnArchitecture();
                return true;
            }
            catch (Exception)
            {
                folderName = null;
                return false;
            }
        }

        /// <summary>
        /// Checks if architecture is supported for this SDK to run on.
        /// </summary>
        /// <returns>true if supported, false otherwise.</returns>
        public static bool IsSupportedArchitecture()
        {
            // NB! SDK works based on running process' architecture, not OS architecture.
            try
            {
                // X86 and Arm map to known Architecture values but are not in the supported list,
                // so they give false rather than an exception.
                return SupportedArchitectures().Contains(GetProcessorArchitecture());
            }
            catch (PlatformNotSupportedOpenVpnSdkException)
            {
                return false;
            }
        }

        /// <summary>
        /// List of architectures currently supported.
        /// </summary>
        public static Architecture[] SupportedArchitectures() => new Architecture[] { Architecture.X64, Architecture.Arm64 };

        /// <summary>
        /// Returns current process' Architecture.
        /// </summary>
        /// <returns>process' architecture.</returns>
        /// <exception cref="PlatformNotSupportedOpenVpnSdkException">when architecture is not supported.</exception>
        public static Architecture GetProcessorArchitecture()
        {
            // This reads the native machine value from IsWow64Process2, or from the registry if
            // that call fails.
            ushort machine = GetImageFileMachine();

            return machine switch
            {
                IMAGE_FILE_MACHINE_I386 => Architecture.X86,
                IMAGE_FILE_MACHINE_AMD64 => Architecture.X64,
                IMAGE_FILE_MACHINE_ARMNT => Architecture.Arm,
                IMAGE_FILE_MACHINE_ARM64 => Architecture.Arm64,
                _ => throw new PlatformNotSupportedOpenVpnSdkException($"Unknown architecture IMAGE_FILE_MACHINE_*: 0x{machine:X4}"),
            };
        }

        /// <summary>
        /// If IsWow64Process2 is not available or fails, the registry value is used instead.
        /// </summary>
        private static ushort GetImageFileMachine()
        {
            try
            {
                NativeMethods.IsWow64Process2(NativeMethods.GetCurrentProcess(), out ushort _, out ushort native);
                return native;
            }
            catch (Exception)
            {
                // A null result from the registry reaches the default arm and throws
                // PlatformNotSupportedOpenVpnSdkException.
                var architecture = GetNativeArchitectureFromRegistry();
                return architecture switch
                {
                    "x86" => IMAGE_FILE_MACHINE_I386,
                    "ARM" => IMAGE_FILE_MACHINE_ARMNT,
                    "AMD64" => IMAGE_FILE_MACHINE_AMD64,
                    "ARM64" => IMAGE_FILE_MACHINE_ARM64,
                    _ => throw new PlatformNotSupportedOpenVpnSdkException($"Unknown architecture from registry: {architecture}"),
                };
            }
        }

        /// <summary>
        /// Any registry error gives null, which the caller reports as an unknown architecture.
        /// </summary>
        private static string GetNativeArchitectureFromRegistry()
        {
            try
            {
                const string EnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
                // The key is opened read-only and closed once the value is read.
                using (var environmentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(EnvironmentKey))
                {
                    return environmentKey?.GetValue("PROCESSOR_ARCHITECTURE")?.ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
