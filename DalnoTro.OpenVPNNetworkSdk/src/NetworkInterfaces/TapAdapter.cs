/*
 * Installs, tunes and removes a virtual network adapter driver by running command lines through
 * cmd.exe and PowerShell. Ensure and Uninstall each set the driver folder before building any
 * command, because DevconPath and DriverPath read it. Their work runs under one lock inside a
 * wrapper that logs and swallows every exception, so callers never see a failure. Each command
 * runs in a fresh ProcessHarness with a 10 second limit, and its output lines go to the log
 * action.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DalnoTro.OpenVPNNetworkSdk.NetworkInterfaces
{
    internal class TapAdapter
    {
        private readonly Action<string> _logAction;
        private readonly Action<string, Exception> _logErrorAction;
        private readonly object _lock = new object();
        private readonly string _cmdPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\cmd.exe";
        private readonly string _tapHardwareId;
        private readonly string _tapDeviceDescription;
        private string DevconPath => Path.Combine(_driversRootFolderPath, "devcon.exe");
        private string DriverPath => Path.Combine(_driversRootFolderPath, "OemVista.inf");
        private string _driversRootFolderPath;
        /// <summary>
        /// On an x64 process this resolves to BaseDirectory\Resources\amd64\Drivers. On an
        /// unsupported architecture the folder lookup throws instead, and the Ensure or Uninstall
        /// wrapper logs that.
        /// </summary>
        private static string DefaultDriversRootFolderPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory!, "Resources", PlatformCompatibility.GetDefaultFolderBasedOnArchitecture() ?? "", "Drivers");

        public TapAdapter(Action<string> logAction, Action<string, Exception> logErrorAction, string tapHardwareId, string tapDeviceDescription)
        {
            // Null actions become no-ops, so later calls need no null checks.
            _logAction = logAction ?? ((string s) => { });
            _logErrorAction = logErrorAction ?? ((string s, Exception e) => { });
            _tapHardwareId = tapHardwareId;
            _tapDeviceDescription = tapDeviceDescription;
        }

        public void Ensure(string driverRootPath = null)
        {
            SafeActionOnTapAdapter(() =>
            {
                lock (_lock)
                {
                    // The root folder is stored in a field that DevconPath and DriverPath read. It
                    // is set under the lock, so a concurrent call cannot change it midway.
                    _driversRootFolderPath = driverRootPath ?? DefaultDriversRootFolderPath;
                    EnsureTapAdapter();
                    SetInterfaceMetric();
                }
            });
        }

        public void Uninstall(string driverRootPath = null)
        {
            SafeActionOnTapAdapter(() =>
            {
                lock (_lock)
                {
                    _driversRootFolderPath = driverRootPath ?? DefaultDriversRootFolderPath;
                    // When a /C line starts with a quote, cmd strips its outer pair of quotes. The
                    // whole command is therefore wrapped in one extra pair, keeping the quotes
                    // around the devcon path intact, e.g. /C ""X\devcon.exe" remove id ".
                    RunCmd(@"/C """"" + DevconPath + @""" remove " + StripCmdSpecialCharacters(_tapHardwareId) + @" """);
                }
            });
        }

        /// <summary>
        /// Sets metric 1 on the adapter whose description matches exactly, so Windows prefers its
        /// routes over those of higher-metric interfaces.
        /// </summary>
        private void SetInterfaceMetric()
            => RunPowerShell(@"-NoProfile -ExecutionPolicy Bypass -Command """
                + @"Get-NetAdapter | Where-Object -FilterScript {$_.InterfaceDescription -Eq '" + EscapePowerShellLiteral(_tapDeviceDescription) + @"'} | Set-NetIPInterface -InterfaceMetric 1" + @"""");

        /// <summary>
        /// In cmd, || runs the install only when the pipeline before it fails. findstr fails when
        /// no line matches, so the driver is installed only if devcon's find output lacks the
        /// description.
        /// </summary>
        private void EnsureTapAdapter()
            => RunCmd(
                @"/C  """"" + DevconPath +
                    @""" find " + StripCmdSpecialCharacters(_tapHardwareId) + @" | findstr " + '"' + StripCmdSpecialCharacters(_tapDeviceDescription) + '"' + @" || " +
                    '"' + DevconPath + @""" install """ + DriverPath + @""" " + StripCmdSpecialCharacters(_tapHardwareId) + '"');

        /// <summary>
        /// Removes characters that would end cmd quoting or chain commands, e.g. "a&amp;b|c"
        /// becomes "abc". A null value passes through as null.
        /// </summary>
        private static string StripCmdSpecialCharacters(string value)
            => value == null ? null : new string(value.Where(c => "\"&|<>^%".IndexOf(c) < 0).ToArray());

        /// <summary>
        /// Double quotes are dropped because they would end the -Command string. Each single quote,
        /// including typographic ones, is doubled, so it's becomes it''s inside the '...' literal.
        /// </summary>
        private static string EscapePowerShellLiteral(string value)
            => value == null ? null : Regex.Replace(value.Replace("\"", ""), "['\u2018\u2019\u201A\u201B]", "$0$0");

        private void SafeActionOnTapAdapter(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                _logErrorAction("Failed action for tap adapter " + _tapDeviceDescription, e);
            }
        }

        private void RunCmd(string argsString)
        {
            var process = new ProcessHarness(_logAction, _logErrorAction);
            process.NewOutputLine += (object s, string e) => _logAction(e);
            process.RunInNewProcess(_cmdPath, argsString, timeoutMilliseconds: 10000);
        }

        private void RunPowerShell(string argsString)
        {
            var process = new ProcessHarness(_logAction, _logErrorAction);
            process.NewOutputLine += (object s, string e) => _logAction(e);
            // No path is given here, unlike _cmdPath, so PowerShell is found by the normal
            // executable search.
            process.RunInNewProcess("PowerShell", argsString, timeoutMilliseconds: 10000);
        }
    }
}
