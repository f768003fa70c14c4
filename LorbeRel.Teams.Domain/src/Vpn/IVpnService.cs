/*
 * Service-level VPN contract covering connecting with gateway state info, disconnecting, querying
 * the current state, clearing the footprint and setting DNS servers, all asynchronously; state
 * changes and errors arrive through two events.
 */
using System;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn
{
    public interface IVpnService
    {
        Task Connect(VpnStateGatewayInfo vpnStateGatewayInfo);
        Task Disconnect();
        Task<VpnStateEventArgs> GetCurrentState();
        Task ClearFootprint();
        Task SetDnsServers(DnsServers dnsServers);

        event EventHandler<VpnStateEventArgs> OnStateChanged;
        event EventHandler<VpnErrorEventArgs> OnErrorOccured;
    }
}
