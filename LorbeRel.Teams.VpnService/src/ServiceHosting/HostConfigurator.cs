using System;
using System.Reflection;
using System.ServiceProcess;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    /// <summary>
    /// Collects what ServiceHostRunner needs: the install options and the service to run.
    /// </summary>
    public class HostConfigurator
    {
        private Func<string, ServiceBase> _createService;

        internal ServiceInstallOptions Options { get; } = new ServiceInstallOptions();

        /// <summary>
        /// Takes the display name from the assembly title and the description from the assembly
        /// description of this executable.
        /// </summary>
        public void UseAssemblyInfoForServiceInfo()
        {
            var assembly = Assembly.GetExecutingAssembly();
            Options.DisplayName = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            Options.Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
        }

        public void ServiceName(string serviceName) => Options.ServiceName = serviceName;

        public void RunAsLocalSystem() => Options.Account = ServiceAccount.LocalSystem;

        public void StartAutomatically() => Options.StartType = ServiceStartMode.Automatic;

        public void Service<T>(Action<ServiceConfigurator<T>> configure)
        {
            var configurator = new ServiceConfigurator<T>();
            configure(configurator);
            _createService = name => new HostedService<T>(name, configurator);
        }

        internal ServiceBase CreateService()
        {
            if (_createService == null)
            {
                throw new ServiceHostRunnerException("No service is configured.");
            }

            return _createService(Options.ServiceName);
        }
    }
}
