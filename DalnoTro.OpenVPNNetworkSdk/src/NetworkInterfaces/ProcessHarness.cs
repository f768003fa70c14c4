/*
 * Runs an external executable hidden, with its streams redirected: each standard output line goes
 * to NewOutputLine subscribers, while error lines and the exit code go only to the log action.
 * RunInNewProcess builds the process, starts it with asynchronous line reads, waits up to the
 * timeout and then disposes it. Any exception along the way is logged, not thrown. StartProcess is
 * virtual, so a derived class can change how the process is started.
 */
using System;
using System.Diagnostics;

namespace DalnoTro.OpenVPNNetworkSdk.NetworkInterfaces
{
    internal class ProcessHarness
    {
        public event EventHandler<string> NewOutputLine;

        private readonly Action<string> _logAction;
        private readonly Action<string, Exception> _logErrorAction;

        public ProcessHarness(Action<string> logAction, Action<string, Exception> logErrorAction)
        {
            _logAction = logAction;
            _logErrorAction = logErrorAction;
        }

        /// <summary>
        /// The caller learns neither the exit code nor whether the wait ended by exit or by
        /// timeout; both show up only in the log.
        /// </summary>
        public void RunInNewProcess(string exePath, string argsString, int timeoutMilliseconds)
        {
            _logAction($"Preparing process with arguments: {exePath} {argsString}");
            var process = CreateProcess(exePath, argsString);
            try
            {
                StartProcess(process);

                process.WaitForExit(timeoutMilliseconds);
            }
            catch (Exception e)
            {
                _logErrorAction($"Failed to run process for {exePath}.", e);
            }
            finally
            {
                // Disposed after a run or a failure alike, which frees its handle and pipes.
                process.Dispose();
            }
        }

        protected virtual void StartProcess(Process process)
        {
            _logAction("Starting new  process.");
            process.Start();
            // The asynchronous reads can only begin after Start. From then on, the handlers
            // attached in CreateProcess run on pool threads, concurrently with the wait in
            // RunInNewProcess.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            _logAction($"Started new process (id: {process.Id} name: {process.ProcessName})");
        }

        private Process CreateProcess(string executablePath, string argString)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = executablePath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    Verb = "runas",
                },
                EnableRaisingEvents = true
            };

            process.OutputDataReceived += (object s, DataReceivedEventArgs e) =>
            {
                // Data is null when the output stream closes, so this check keeps that end signal
                // from subscribers. Empty lines still pass through.
                if (e.Data != null) NewOutputLine?.Invoke(this, e.Data);
            };

            process.ErrorDataReceived += (object s, DataReceivedEventArgs e) =>
            {
                // Unlike standard output, empty error lines are dropped as well.
                if (!string.IsNullOrEmpty(e.Data))
                    _logAction("Error: " + e.Data);
            };

            // Exited is raised only because EnableRaisingEvents is true, and ExitCode can be read
            // here because the process has ended.
            process.Exited += (object s, EventArgs e) =>
                _logAction($"{executablePath} process (id: {((Process)s).Id}) exited with exit code {((Process)s).ExitCode}");

            // Arguments go as one raw string, so callers own all quoting.
            process.StartInfo.Arguments = argString;
            return process;
        }
    }
}
