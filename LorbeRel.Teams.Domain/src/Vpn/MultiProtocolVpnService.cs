/*
 * Puts one VPN service in front of several protocol adapters. The constructor subscribes to each
 * adapter's state and error events and re-raises them with the adapter kept as sender. Credentials
 * arrive through ServiceCredentialsChangedEvent and DNS servers through SetDnsServers. Connect
 * needs credentials. It stops each adapter that cannot handle the requested protocol, then
 * connects the single one that can. Disconnect, ClearFootprint and GetCurrentState call every
 * adapter in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public class MultiProtocolVpnService : IVpnService, IListen<ServiceCredentialsChangedEvent>
    {
        private readonly IEnumerable<IVpnServiceAdapter> _vpnServiceAdapters;
        /// <summary>
        /// Set only by Handle(ServiceCredentialsChangedEvent); Connect reads it on every call, so
        /// later changes apply from the next connect.
        /// </summary>
        private Option<ServiceCredentials> _serviceCredentials;
        /// <summary>
        /// Starts as DnsServers.Empty so Connect has a value to pass even if SetDnsServers was
        /// never called.
        /// </summary>
        private DnsServers _dnsServers = DnsServers.Empty;

        public MultiProtocolVpnService(IEnumerable<IVpnServiceAdapter> vpnServiceAdapters)
        {
            _vpnServiceAdapters = vpnServiceAdapters;

            // These subscriptions are not removed anywhere here, so adapter events keep reaching
            // this service's listeners for its whole lifetime.
            _vpnServiceAdapters.Apply(vpnService =>
            {
                vpnService.OnStateChanged += StateChanged;
                vpnService.OnErrorOccured += ErrorOccured;
            });
        }

        public event EventHandler<VpnStateEventArgs> OnStateChanged;
        public event EventHandler<VpnErrorEventArgs> OnErrorOccured;

        public async Task Connect(VpnStateGatewayInfo vpnStateGatewayInfo)
        {
            if (vpnStateGatewayInfo is null)
            {
                throw new ArgumentNullException(nameof(vpnStateGatewayInfo));
            }

            if (!vpnStateGatewayInfo.HostName.HasValue)
            {
                throw new ArgumentNullException(nameof(vpnStateGatewayInfo.HostName));
            }

            // Without credentials, listeners are told the state is Disconnected with no gateway
            // info, and all adapters are stopped instead of an exception being thrown.
            if (!_serviceCredentials.HasValue)
            {
                OnStateChanged?.Invoke(this, new VpnStateEventArgs(VpnState.Disconnected, true, Option<VpnStateGatewayInfo>.None));
                await Disconnect();
                return;
            }

            var serviceCredentials = _serviceCredentials.Value;

            if (serviceCredentials.Username is null) throw new InvalidOperationException("Service credentials username was null when calling Connect()");
            if (serviceCredentials.Password is null) throw new InvalidOperationException("Service credentials password was null when calling Connect()");

            // Adapters for other protocols are stopped in parallel and awaited first, so they are
            // down before the matching adapter starts connecting.
            await Task.WhenAll(_vpnServiceAdapters.Where(a => !a.CanConnect(vpnStateGatewayInfo.VpnProtocol))
                                                  .Select(a => a.Disconnect()));

            // Single throws InvalidOperationException if no adapter, or more than one, reports
            // CanConnect for the requested protocol.
            await _vpnServiceAdapters.Single(a => a.CanConnect(vpnStateGatewayInfo.VpnProtocol))
                                               .Connect(vpnStateGatewayInfo, serviceCredentials, _dnsServers);
        }

        public Task Disconnect()
        {
            return Task.WhenAll(_vpnServiceAdapters.Select(a => a.Disconnect()));
        }

        public Task ClearFootprint()
        {
            return Task.WhenAll(_vpnServiceAdapters.Select(a => a.ClearFootprint()));
        }

        public Task SetDnsServers(DnsServers dnsServers)
        {
            return SyncTask.Run(() => { _dnsServers = dnsServers; });
        }

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            // All adapters are queried in parallel. The result is the first state that is not
            // Disconnected, in adapter order, or else the first adapter's state. First throws when
            // there are no adapters.
            var states = await Task.WhenAll(_vpnServiceAdapters.Select(a => a.GetCurrentState()));

            return states.FirstOrDefault(vpnState => vpnState.ConnectionState != VpnState.Disconnected)
                   ?? states.First();
        }

        public Task Handle(ServiceCredentialsChangedEvent e)
        {
            return SyncTask.Run(() => { _serviceCredentials = e.ServiceCredentials; });
        }

        private void ErrorOccured(object sender, VpnErrorEventArgs e)
        {
            OnErrorOccured?.Invoke(sender, e);
        }

        private void StateChanged(object sender, VpnStateEventArgs e)
        {
            OnStateChanged?.Invoke(sender, e);
        }
    }
}
