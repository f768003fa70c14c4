using System;
using System.ServiceModel;
using LorbeRel.Teams.VpnService.Log;

namespace LorbeRel.Teams.VpnService.ServiceHosting
{
    /// <summary>
    /// The service side of LorbeRel.Teams.Infrastructure's InprocChannelFactory: the same address and binding.
    /// </summary>
    public class InprocHostFactory
    {
        private readonly ILog _log;

        public InprocHostFactory(ILog log)
        {
            _log = log;
            _log.Init(nameof(InprocHostFactory));
        }

        /// <summary>
        /// The service object is the one instance behind the endpoint, so its ServiceBehavior must
        /// say InstanceContextMode.Single. Example: ("LorbeRelTeams", "KillSwitchService") listens
        /// at net.pipe://localhost/LorbeRelTeams/KillSwitchService.
        /// </summary>
        public SafeServiceHost Create<T>(T service, string baseSegment, string endpoint)
        {
            var address = new Uri($"net.pipe://localhost/{baseSegment}/{endpoint}");
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(T), new NetNamedPipeBinding(), address);
            host.Opened += (s, e) => _log.Info($"Listening at {address}");
            host.Closed += (s, e) => _log.Info($"Closed {address}");

            return new SafeServiceHost(host);
        }
    }
}
