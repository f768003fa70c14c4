/*
 * Restarts a Windows service by running PowerShell's Restart-Service through
 * WinProcess.RunProcessAsAdmin, then logs the result according to the exit code.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Service;

namespace LorbeRel.Teams.Infrastructure.Service
{
    public class WindowsService : IService
    {
        private readonly string _windowsServiceName;
        private readonly ILog _log;

        public WindowsService(string windowsServiceName, ILog log)
        {
            _windowsServiceName = windowsServiceName;
            _log = log;
        }

        public async Task Restart()
        {
            var process = new WinProcess();
            // The name is escaped before it goes inside single quotes. For example, Svc'A becomes
            // Restart-Service -Name 'Svc''A'. The command is then Base64-encoded from its UTF-16LE
            // bytes, which is the form -EncodedCommand expects.
            var command = $"Restart-Service -Name '{EscapeForSingleQuotes(_windowsServiceName)}'";
            var encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(command));
            var exitCode = await process.RunProcessAsAdmin(
                            "PowerShell",
                            $"-EncodedCommand {encodedCommand}");
            // Only exit code 0 is logged as success. Code 1223 is logged as a warning about
            // missing admin rights, and every other code as an error.
            if (exitCode == 0)
            {
                _log.Info("Restart-Service completed successfully");
                return;
            }
            else if (exitCode == 1223)
            {
                _log.Warn("Restart-Service was not granted admin rights");
                return;
            }

            _log.Error($"Restart-Service got error code {exitCode}");
        }

        private static string EscapeForSingleQuotes(string value)
        {
            // Null becomes an empty string. The ASCII single quote and the four typographic single
            // quotes are each doubled, so PowerShell reads them as literal text rather than as the
            // end of the string.
            return (value ?? string.Empty)
                .Replace("'", "''")
                .Replace("\u2018", "\u2018\u2018")
                .Replace("\u2019", "\u2019\u2019")
                .Replace("\u201A", "\u201A\u201A")
                .Replace("\u201B", "\u201B\u201B");
        }
    }
}
