/*
 * Installs or uninstalls a service using an installer built from the options by a factory. After a
 * successful install, the service is started.
 */
using System.Collections;
using System.Configuration.Install;
using LorbeRel.Teams.ServiceContracts;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    internal sealed class TransactedServiceInstaller
    {
        private readonly NetTransactedServiceInstallerFactory _installerFactory;
        private readonly ServiceStarter _serviceStarter;

        public TransactedServiceInstaller(
            NetTransactedServiceInstallerFactory installerFactory,
            ServiceStarter serviceStarter)
        {
            _installerFactory = installerFactory;
            _serviceStarter = serviceStarter;
        }

        public void Install(ServiceInstallOptions options)
        {
            var installer = _installerFactory.Create(options);
            // The handler is attached before Install runs so that it is in place when Committed
            // fires. It starts the service named in the options.
            installer.Committed += (s, e) => { _serviceStarter.Start(options.ServiceName); };
            installer.Install(new Hashtable());
        }

        public void Uninstall(ServiceInstallOptions options)
        {
            _installerFactory.Create(options).Uninstall(null);
        }
    }
}
