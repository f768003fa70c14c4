/*
 * Holds DNS servers for threat blocking. Reading DnsServers never yields null, because it falls
 * back to DnsServers.Empty when unset or set to null.
 */
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.ThreatBlock
{
    public class ThreatBlockConfiguration
    {
        private DnsServers _dnsServers;
        public DnsServers DnsServers
        {
            get => _dnsServers ?? DnsServers.Empty;
            set => _dnsServers = value;
        }
    }
}
