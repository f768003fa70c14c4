/*
 * Per-technology VPN backend: unlike IVpnService, its Connect also takes service credentials and
 * DNS servers together. The synchronous CanConnect tells whether the adapter handles a given
 * protocol, and state and errors are raised as events.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public interface IVpnServiceAdapter
    {
        bool CanConnect(VpnTechnology vpnProtocol);

        Task Connect(
            VpnStateGatewayInfo vpnStateGatewayInfo,
            ServiceCredentials serviceCredentials,
            DnsServers dnsServers
        );

        Task Disconnect();
        Task ClearFootprint();
        Task<VpnStateEventArgs> GetCurrentState();

        event EventHandler<VpnStateEventArgs> OnStateChanged;
        event EventHandler<VpnErrorEventArgs> OnErrorOccured;
    }
}
