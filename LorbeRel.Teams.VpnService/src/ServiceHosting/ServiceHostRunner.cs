using System;
using System.Linq;
using System.ServiceProcess;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    public static class ServiceHostRunner
    {
        /// <summary>
        /// "install" registers the executable as a service and starts it, "uninstall" removes it
        /// (both on Windows only); without arguments the configured service runs under the
        /// service control manager (or mono-service).
        /// </summary>
        public static void Run(string[] args, Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);

            var command = args.FirstOrDefault()?.ToLowerInvariant();
            switch (command)
            {
                case null:
                    ServiceBase.Run(host.CreateService());
                    return;

                case "install":
                case "uninstall":
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    {
                        throw new ServiceHostRunnerException($"'{command}' is only possible on Windows.");
                    }

                    var installer = new TransactedServiceInstaller(new NetTransactedServiceInstallerFactory(), new ServiceStarter());
                    if (command == "install")
                    {
                        installer.Install(host.Options);
                    }
                    else
                    {
                        installer.Uninstall(host.Options);
                    }
                    return;

                default:
                    throw new ServiceHostRunnerException($"Unknown argument '{args[0]}'; expected install or uninstall.");
            }
        }
    }
}
