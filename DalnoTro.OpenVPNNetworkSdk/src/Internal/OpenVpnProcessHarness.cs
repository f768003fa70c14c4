/*
 * Runs the OpenVPN executable as a child process. StartNewProcess builds the command line (config
 * from stdin, management host and current port, optional stdin management password) and writes the
 * config to standard input, ended by Ctrl+Z. If a management password is given, it then waits on
 * standard error for the prompt and answers it. Standard output lines are logged and scanned for
 * the route gateway and server endpoint, which are kept in volatile fields and cleared at each
 * start. KillAllOpenVpnProcesses targets every process with the configured name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace DalnoTro.OpenVPNNetworkSdk.Internal
{
    internal class OpenVpnProcessHarness
    {
        private const char Eof = (char)26; // Ctrl+Z as End of file indicator
        private readonly OpenVpnOptions _openVpnOptions;
        private readonly Action<string> _logAction;
        private readonly Action<string, Exception> _logErrorAction;
        /// <summary>
        /// The process from the latest StartNewProcess, or null if none was started or the start
        /// failed.
        /// </summary>
        private Process? _lastProcess;
        /// <summary>
        /// Written from the output-event thread and read by callers, hence volatile.
        /// </summary>
        private volatile System.Net.IPAddress? _lastRouteGateway;
        private volatile System.Net.IPAddress? _lastServerEndpoint;

        public System.Net.IPAddress? LastRouteGateway => _lastRouteGateway;
        public System.Net.IPAddress? LastServerEndpoint => _lastServerEndpoint;
        public void ClearLastRouteGateway() => _lastRouteGateway = null;
        public void ClearLastServerEndpoint() => _lastServerEndpoint = null;

        /// <summary>
        /// Matched against the tail of standard error in SetManagementPassword.
        /// </summary>
        private readonly char[] _managementPasswordInquiry = "Enter Management Password:".ToCharArray();

        public OpenVpnProcessHarness(OpenVpnOptions openVpnOptions, Action<string>? logAction,
            Action<string, Exception>? logErrorAction)
        {
            _openVpnOptions = openVpnOptions;
            _logAction = logAction ?? (_ => { });
            _logErrorAction = logErrorAction ?? ((_, _) => { });
        }

        public async Task StartNewProcess(ManagementPortGenerator managementPortGenerator,
            Option<string> managementPassword, string configContent, CancellationToken cancellationToken)
        {
            // Cleared first so values parsed from an earlier connection's output are not reported
            // for the new one.
            _lastRouteGateway = null;
            _lastServerEndpoint = null;
            // The previous connection's process has ended by now; its handle and pipes are freed.
            _lastProcess?.Dispose();
            _lastProcess = CreateOpenVpnProcess(managementPortGenerator, managementPassword.HasValue);
            try
            {
                StartProcess(_lastProcess, configContent);
            }
            catch (Exception)
            {
                // A failed start leaves no process behind, so WaitTillProcessExits then returns
                // true at once.
                _lastProcess.Dispose();
                _lastProcess = null;
                throw;
            }

            // Needed only with the password-protected management option, which makes OpenVPN
            // prompt on standard error.
            if (managementPassword.HasValue)
                await SetManagementPassword(_lastProcess, managementPassword.Value, cancellationToken);
        }

        public void KillAllOpenVpnProcesses() => GetCurrentOpenVpnProcesses().Apply(KillProcess);

        public bool WaitTillProcessExits(int msToWait) => _lastProcess?.WaitForExit(msToWait) ?? true;

        protected virtual IReadOnlyList<Process> GetCurrentOpenVpnProcesses()
            => Process.GetProcessesByName(_openVpnOptions.ProcessName);

        /// <summary>
        /// Errors from killing or waiting are logged, not thrown, so a single stubborn process does
        /// not raise out of KillAllOpenVpnProcesses.
        /// </summary>
        protected virtual void KillProcess(Process process)
        {
            string processDesc = $"id: {process.Id} name: {process.ProcessName}";
            _logAction($"Killing process ({processDesc})");
            ProcessKill();
            // Waits with no timeout after Kill, so this returns only once the process is gone or
            // waiting fails.
            ProcessWaitForExit();
            _logAction($"Process ({processDesc}) exited.");

            void ProcessKill()
            {
                try
                {
                    process.Kill();
                }
                catch (Win32Exception ex) when (ex.NativeErrorCode == unchecked((int)0x80004005))
                {
                    _logAction(
                        $"Exception while killing process ({processDesc}) with code 0x80004005. Probably process is already terminating (or actual access denied).");
                }
                catch (InvalidOperationException)
                {
                    _logAction(
                        $"InvalidOperationException while killing process ({processDesc}). Probably process is already terminated.");
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is Win32Exception)
                {
                    _logErrorAction($"Failed to kill process ({processDesc}).", ex);
                }
            }

            void ProcessWaitForExit()
            {
                try
                {
                    process.WaitForExit();
                }
                catch (Win32Exception ex)
                {
                    _logErrorAction($"Failed to wait for process exit ({processDesc}).", ex);
                }
            }
        }

        protected virtual void StartProcess(Process process, string configContent)
        {
            _logAction($"Starting new OpenVpn process {_openVpnOptions.ProcessName}");
            process.Start();
            // The config goes in before output reading starts, and it must be complete with its
            // Ctrl+Z marker because the process reads it as --config stdin.
            EnterConfig(process.StandardInput, configContent);
            process.BeginOutputReadLine();
            _logAction($"Started new OpenVpn process (id: { process.Id } name: {_openVpnOptions.ProcessName})");
        }

        protected virtual async Task SetManagementPassword(Process openVpnProcess, string pass,
            CancellationToken cancellationTokenExt)
        {
            // Both external cancellation and the 10-second timeout kill the process. That closes
            // standard error, so ReadAsync returns 0 and the else branch reports either
            // cancellation or an IOException.
            using (cancellationTokenExt.Register(CancelPasswordInput))
            {
                // 10 seconds for management password prompt is more than enough
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    using (cts.Token.Register(CancelPasswordInput))
                    {
                        var sb = new StringBuilder();
                        char[] buffer = new char[256];
                        int bufferIndex = 0;
                        while (true)
                        {
                            // Each read appends after earlier data, so bufferIndex counts all
                            // characters received so far and the prompt check sees the whole text.
                            int bytesReadLastTime =
                                await openVpnProcess.StandardError.ReadAsync(buffer, bufferIndex,
                                    buffer.Length - bufferIndex);
                            
                            if (bytesReadLastTime> 0)
                            {
                                bufferIndex += bytesReadLastTime;
                                // Checked after every read because the prompt is not followed by a
                                // line break, which a line-based read would wait for.
                                if (EndsWithSequence(buffer, bufferIndex, _managementPasswordInquiry))
                                {
                                    await openVpnProcess.StandardInput.WriteAsync(pass);
                                    _logAction("Management password successfully set");
                                    break;
                                }

                                // Only text before the prompt is kept, for the error message if
                                // the stream ends.
                                sb.Append(buffer, bufferIndex - bytesReadLastTime, bytesReadLastTime);
                            }
                            else
                            {
                                // The caller's cancellation takes priority over the IOException,
                                // so callers see OperationCanceledException.
                                cancellationTokenExt.ThrowIfCancellationRequested();
                                throw new IOException(
                                    $"Couldn't enter management password, because stream ended without password prompt: ```{sb}```");
                            }
                        }
                    }
                }
            }

            void CancelPasswordInput() 
                => openVpnProcess.Kill();
        }

        private void EnterConfig(StreamWriter inputStream, string configContent)
        {
            inputStream.Write(configContent);
            inputStream.Write(Eof);
        }

        internal static bool TryParseRouteGateway(string logLine, out System.Net.IPAddress? gateway)
            => TryParseIpv4AfterMarker(logLine, "ROUTE_GATEWAY ", '/', out gateway);

        internal static bool TryParseServerEndpoint(string logLine, out System.Net.IPAddress? endpoint)
            => TryParseIpv4AfterMarker(logLine, "Peer Connection Initiated with [AF_INET]", ':', out endpoint);

        private static bool TryParseIpv4AfterMarker(string logLine, string marker, char delimiter,
            out System.Net.IPAddress? address)
        {
            address = null;
            if (string.IsNullOrEmpty(logLine))
                return false;
            int markerIdx = logLine.IndexOf(marker, StringComparison.Ordinal);
            if (markerIdx < 0)
                return false;
            int valueStart = markerIdx + marker.Length;
            int valueEnd = logLine.IndexOf(delimiter, valueStart);
            if (valueEnd < 0)
                return false;
            string text = logLine.Substring(valueStart, valueEnd - valueStart).Trim();
            return System.Net.IPAddress.TryParse(text, out address)
                && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Drops trailing whitespace, then compares the last pattern.Length characters of the first
        /// count chars; text ending in 'Enter Management Password: \r\n' matches.
        /// </summary>
        private bool EndsWithSequence(char[] buffer, int count, char[] pattern)
        {
            while (count > 0 && char.IsWhiteSpace(buffer[count - 1]))
                count--;

            return count >= pattern.Length && buffer.Skip(count - pattern.Length).Take(pattern.Length)
                .SequenceEqual(pattern);
        }

        private Process CreateOpenVpnProcess(ManagementPortGenerator managementPortGenerator,
            bool usePasswordProtectedManagement)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = _openVpnOptions.ExecutablePath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                },
                EnableRaisingEvents = true,
            };
            // Runs on a thread-pool thread for each output line after BeginOutputReadLine; a null
            // Data marks end of output and is skipped.
            process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                    {
                        if (TryParseRouteGateway(e.Data, out var gateway))
                            _lastRouteGateway = gateway;

                        if (TryParseServerEndpoint(e.Data, out var endpoint))
                            _lastServerEndpoint = endpoint;

                        _logAction(e.Data);
                    }
                };
            // Exited fires only because EnableRaisingEvents is set above.
            process.Exited += (s, e)
                => _logAction(
                    $"OpenVPN process (id: { ((Process)s).Id }) exited with exit code {((Process)s).ExitCode}");
            // The port is read from the generator at creation, so the process uses whichever port
            // is current then.
            var processArgs = CreateOpenVpnProcessArgs(_openVpnOptions.ManagementHost,
                managementPortGenerator.CurrentPort, _openVpnOptions.PluginPath, usePasswordProtectedManagement);
            process.StartInfo.Arguments = String.Join(" ", processArgs);
            return process;
        }

        private List<string> CreateOpenVpnProcessArgs(string managementHost, int managementPort, string pluginPath,
            bool usePasswordProtectedManagement)
        {
            // --config stdin pairs with EnterConfig, and 'stdin' on --management makes OpenVPN
            // read its management password from standard input, which SetManagementPassword
            // supplies.
            var args = new List<string>
            {
                "--config \"stdin\"",
                "--hand-window 30",
                "--management-hold",
                "--management-query-passwords",
                $"--connect-retry-max {_openVpnOptions.TimesToRetry}",
                $"--server-poll-timeout {_openVpnOptions.ServerPollTimeout.TotalSeconds}",
                "--suppress-timestamps",
                (usePasswordProtectedManagement)
                    ? $"--management {managementHost} {managementPort} stdin"
                    : $"--management {managementHost} {managementPort}",
                "--service \"" + _openVpnOptions.OpenVpnServiceExitEventName + "\" 0",
            };

            // The plugin argument is added only when the file exists.
            if (File.Exists(pluginPath))
                args.Add("--plugin \"" + pluginPath + "\"");

            return args;
        }
    }
}
