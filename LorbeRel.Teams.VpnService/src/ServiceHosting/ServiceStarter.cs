using System.ServiceProcess;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    public class ServiceStarter
    {
        /// <summary>
        /// Asks the service control manager to start the installed service; it does not wait for
        /// the service to be running.
        /// </summary>
        public void Start(string serviceName)
        {
            using (var controller = new ServiceController(serviceName))
            {
                controller.Start();
            }
        }
    }
}
