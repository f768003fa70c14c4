/*
 * Launches external commands and reports their exit codes asynchronously. RunProcess starts a
 * hidden process with redirected output, forwards each non-blank stdout and stderr line to
 * caller-supplied loggers, awaits exit through an event-backed task and returns the exit code.
 * RunProcessAsAdmin starts the command with the runas verb and returns only the exit code. Both
 * return -1 when no process is started, and they return start failures as an error code instead of
 * throwing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.Utils
{
  public class WinProcess
  {
    public async Task<int> RunProcess(string command, string arguments, Action<string> outputLogger, Action<string, Exception> errorLogger)
    {
      try
      {
        using (Process process = Start(command, arguments))
        {
          if (process == null)
          {
            return -1;
          }
          else
          {
            // Handlers are attached before reading begins so no line is missed, and draining both
            // redirected pipes keeps the child from stalling on a full buffer.
            WireProcessOutputLogging(process, outputLogger, errorLogger);
            await WaitForExitAsync(process);
            if (process.ExitCode != 0)
              outputLogger(string.Format("{0} exit code was {1}", command, process.ExitCode));
            return process.ExitCode;
          }
        }
      }
      catch (TimeoutException exception)
      {
        errorLogger(string.Format("Failed to start a process ({0} {1}). Timeout ErrorCode: {2}", command, arguments, exception.HResult), exception);
        return exception.HResult;
      }
      catch (Win32Exception winExp)
      {
        errorLogger(string.Format("Failed to start a process ({0} {1}). Windows Native ErrorCode: {2}", command, arguments, winExp.NativeErrorCode), winExp);

        // The native error code is returned in place of an exit code, so callers cannot tell a
        // start failure from a process that exited with the same value.
        return winExp.NativeErrorCode;
      }
    }

    public async Task<int> RunProcessAsAdmin(string command, string arguments)
    {
      try
      {
        using (Process process = StartAsAdmin(command, arguments))
        {
          if (process == null)
          {
            return -1;
          }
          else
          {
            await WaitForExitAsync(process);
            return process.ExitCode;
          }
        }
      }
      catch (Win32Exception e)
      {
        return e.NativeErrorCode;
      }
      catch (TimeoutException e)
      {
        return e.HResult;
      }
    }

    private static Process Start(string command, string arguments)
    {
      return Process.Start(new ProcessStartInfo(command, arguments)
      {
        CreateNoWindow = true,
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      });
    }

    private static Process StartAsAdmin(string command, string arguments)
    {
      // No output is redirected here, so nothing is logged and only the exit code comes back.
      return Process.Start(new ProcessStartInfo(command, arguments)
      {
        // Run as admin
        Verb = "runas",
        WindowStyle = ProcessWindowStyle.Hidden
      });
    }

    private static void WireProcessOutputLogging(Process process, Action<string> outputLogger, Action<string, Exception> errorLogger)
    {
      process.OutputDataReceived += (sender, args) =>
      {
        if (!string.IsNullOrWhiteSpace(args.Data))
          outputLogger("Output: " + args.Data);
      };

      process.ErrorDataReceived += (sender, args) =>
      {
        if (!string.IsNullOrWhiteSpace(args.Data))
          errorLogger("Error:  " + args.Data, null);
      };

      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
    }

    private static Task WaitForExitAsync(Process process, CancellationToken cancellationToken = default)
    {
      TaskCompletionSource<Process> tcs = new TaskCompletionSource<Process>();

      process.EnableRaisingEvents = true;
      process.Exited += (sender, args) => tcs.TrySetResult(null);
      // Covers a process that exited before the Exited handler was attached, and TrySetResult
      // ignores the second completion if the event also fires.
      if (process.HasExited)
        tcs.TrySetResult(null);

      if (cancellationToken != default)
        cancellationToken.Register(tcs.SetCanceled);

      return tcs.Task;
    }
  }
}
