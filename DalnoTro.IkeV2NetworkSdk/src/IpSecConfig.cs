/*
 * Applies fixed IPsec cipher settings to an existing Windows VPN connection by running
 * PowerShell's Set-VpnConnectionIPsecConfiguration through WinProcess. Each parameter value is the
 * name of a member of the private enums below. A non-zero exit code is reported through errorLog
 * rather than thrown, so callers carry on after a failure.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace DalnoTro.IkeV2NetworkSdk
{
    internal class IpSecConfig
    {
        public IpSecConfig(WinProcess winProcess)
        {
            _winProcess = winProcess;
        }

        public async Task AddIpSecConfigurations(string entryName, Action<string, Exception> errorLog)
        {
            // Single quotes are doubled to escape the name inside a PowerShell single-quoted
            // string, so Bob's VPN becomes 'Bob''s VPN'. A null name yields ''. Standard output is
            // discarded.
            var errorCode = await _winProcess.RunProcess("PowerShell",
                "-NoProfile -ExecutionPolicy Bypass " +
                $"Set-VpnConnectionIPsecConfiguration -ConnectionName '{entryName?.Replace("'", "''")}' " +
                $"-AuthenticationTransformConstants {AuthenticationTransformConstants.SHA256128} " +
                $"-CipherTransformConstants {CipherTransformConstants.AES256} " +
                $"-EncryptionMethod {EncryptionMethod.AES256} " +
                $"-IntegrityCheckMethod {IntegrityCheckMethod.SHA384} " +
                $"-PfsGroup {PfsGroup.None} " +
                $"-DHGroup {DHGroup.Group14} " +
                "-PassThru -Force",
                output => { },
                errorLog);
            // A failed run is logged with a null exception, and the method still completes
            // normally.
            if (errorCode != 0)
            {
                errorLog(
                    $"Couldn't set IpSec configurations. Will use default ones. ErrorCode: {errorCode}",
                    null);
            }
        }

        private readonly WinProcess _winProcess;

        /// <summary>
        /// Only the member names matter, because interpolation calls ToString and the resulting
        /// name is passed as the cmdlet argument. Renaming a member changes the command, while the
        /// numeric values are never used.
        /// </summary>
        private enum AuthenticationTransformConstants
        {
            None,
            MD596,
            SHA196,
            SHA256128,
            GCMAES128,
            GCMAES192,
            GCMAES256
        }

        private enum CipherTransformConstants
        {
            None,
            DES,
            DES3,
            AES128,
            AES192,
            AES256,
            GCMAES128,
            GCMAES192,
            GCMAES256
        }

        private enum DHGroup
        {
            None,
            Group1,
            Group2,
            Group14,
            ECP256,
            ECP384,
            Group24
        }

        private enum EncryptionMethod
        {
            DES,
            DES3,
            AES128,
            AES192,
            AES256
        }

        private enum IntegrityCheckMethod
        {
            MD5,
            SHA196,
            SHA256,
            SHA384
        }

        private enum PfsGroup
        {
            None,
            PFS1,
            PFS2,
            PFS2048,
            ECP256,
            ECP384,
            PFSMM,
            PFS24
        }
    }
}
