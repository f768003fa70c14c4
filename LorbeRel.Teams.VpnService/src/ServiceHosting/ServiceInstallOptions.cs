using System.ServiceProcess;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    /// <summary>
    /// What the service is registered with: its name, the text shown for it, the account it runs
    /// under and how it starts.
    /// </summary>
    public class ServiceInstallOptions
    {
        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public ServiceAccount Account { get; set; } = ServiceAccount.LocalService;

        public ServiceStartMode StartType { get; set; } = ServiceStartMode.Manual;
    }
}
