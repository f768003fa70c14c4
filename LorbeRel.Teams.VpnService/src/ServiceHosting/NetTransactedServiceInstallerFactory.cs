using System.Configuration.Install;
using System.ServiceProcess;
using DalnoTro.Utils;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    /// <summary>
    /// Builds the installer that registers the running executable as a Windows service, in one
    /// transaction: a failed step rolls back the others.
    /// </summary>
    public class NetTransactedServiceInstallerFactory
    {
        public TransactedInstaller Create(ServiceInstallOptions options)
        {
            var installer = new TransactedInstaller
            {
                Context = new InstallContext(null, new[] { "/assemblypath=" + EntryAssemblyInfo.Location })
            };
            installer.Installers.Add(new ServiceProcessInstaller { Account = options.Account });
            installer.Installers.Add(new ServiceInstaller
            {
                ServiceName = options.ServiceName,
                DisplayName = options.DisplayName,
                Description = options.Description,
                StartType = options.StartType
            });
            return installer;
        }
    }
}
