/*
 * Carries the DNS servers to use; passing null throws ArgumentNullException, so consumers always
 * get a value.
 */
using System;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.ThreatBlock
{
    public class ThreatBlockDnsServersChangedEvent
    {
        public ThreatBlockDnsServersChangedEvent(DnsServers dnsServers)
        {
            DnsServers = dnsServers ?? throw new ArgumentNullException(nameof(dnsServers));
        }

        public DnsServers DnsServers { get; }
    }
}
