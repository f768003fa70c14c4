/*
 * Runs the VPN Windows service's life cycle: Program's service runner builds App with the IKEv2,
 * OpenVPN and kill-switch services, a host factory and a certificate store, then calls Start and
 * Stop on it. Start opens one in-process host per service and then makes sure the root certificate
 * is in place. Stop first disconnects OpenVPN and waits for it to report Disconnected, then
 * disposes the hosts. The _hosts list is the state the two halves share.
 */
using LorbeRel.Teams.ServiceContracts.KillSwitch;
using LorbeRel.Teams.ServiceContracts.Vpn.IkeV2;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.ServiceContracts.Vpn.OpenVpn;
using LorbeRel.Teams.VpnService.ServiceHosting;
using LorbeRel.Teams.VpnService.Vpn.Certificates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalnoTro.Utils;

namespace LorbeRel.Teams.VpnService
{
    public class App
    {
        private readonly InprocHostFactory _inprocHostFactory;
        private readonly IIkeV2Service _ikeV2Service;
        private readonly IOpenVpnService _openVpnService;
        private readonly ICertificateStore _certificateStore;
        private readonly IKillSwitchService _killSwitchService;

        /// <summary>
        /// Filled by OpenHosts and emptied by CloseHosts, so a Start after a Stop begins with no
        /// hosts left over from before.
        /// </summary>
        private readonly List<SafeServiceHost> _hosts = new List<SafeServiceHost>();

        public App(InprocHostFactory inprocHostFactory,
                   IIkeV2Service ikeV2Service,
                   IOpenVpnService openVpnService,
                   ICertificateStore certificateStore,
                   IKillSwitchService killSwitchService)
        {
            _inprocHostFactory = inprocHostFactory;
            _ikeV2Service = ikeV2Service;
            _openVpnService = openVpnService;
            _certificateStore = certificateStore;
            _killSwitchService = killSwitchService;
        }

        public void Start()
        {
            OpenHosts();
            _certificateStore.EnsureCyberHopsRootCertificate();
        }

        public void Stop()
        {
            KillRelatedProcesses();
            CloseHosts();
        }

        private void OpenHosts()
        {
            // All three hosts are created before any is opened, each under the same first name and
            // its own service name.
            _hosts.Add(_inprocHostFactory.Create(_ikeV2Service, "LorbeRelTeams", "IkeV2VpnService"));
            _hosts.Add(_inprocHostFactory.Create(_openVpnService, "LorbeRelTeams", "OpenVpnService"));
            _hosts.Add(_inprocHostFactory.Create(_killSwitchService, "LorbeRelTeams", "KillSwitchService"));
            _hosts.Apply(h => h.Open());
        }
        
        private void CloseHosts()
        {
            // Iterating over a copy lets each host be removed from _hosts inside the loop;
            // removing while enumerating _hosts itself would throw InvalidOperationException.
            foreach (var host in _hosts.ToList())
            {
                host.Dispose();
                _hosts.Remove(host);
            }
        }

        /// <summary>
        /// Ends the OpenVPN engine that the service started: the disconnect tells it to stop, and
        /// the SDK kills what is left as the connection goes to Disconnected.
        /// </summary>
        private void KillRelatedProcesses()
        {
            _openVpnService.Disconnect(null).Wait();
            // Polls the state until it is Disconnected or 10 seconds pass; OpenVpnConnection
            // computes the state synchronously. The false returned on timeout is ignored, so Stop
            // still closes the hosts after at most about 10 seconds.
            SpinWait.SpinUntil(() => _openVpnService.GetCurrentConnection().Result.connection.ConnectionState == VpnConnection.State.Disconnected,
                TimeSpan.FromSeconds(10));
        }
    }
}
