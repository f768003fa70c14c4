/*
 * Keeps the threat-block DNS configuration, fetched from the IP API and refreshed through the
 * ExpiringDataRefresh base. It publishes each configuration's DNS servers as a
 * ThreatBlockDnsServersChangedEvent. When the user repository is ready it tries the stored copy
 * first. If that load reports failure, it sends itself an ExpireDataCmd rather than calling the
 * API directly.
 */
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User.Events;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.ThreatBlock
{
    public class ThreatBlockDnsServers : ExpiringDataRefresh<ThreatBlockConfiguration>, IListen<UserRepositoryReadyEvent>
    {
        private readonly IB2BIpApi _ipApi;

        public ThreatBlockDnsServers(IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            IB2BIpApi ipApi)
            :base(events, timer, userRepository)
        {
            _ipApi = ipApi;
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            if (!await LoadFromRepository(e.IsLoginOnline))
            {
                await Handle(new ExpireDataCmd<ThreatBlockConfiguration>());
            }
        }

        protected override async Task<Expiring<ThreatBlockConfiguration>> Get(CancellationToken cancellationToken)
        {
            return await _ipApi.GetThreatBlockDns(cancellationToken);
        }

        protected override object CreateDataChangedEvent(ThreatBlockConfiguration configuration)
        {
            // The DnsServers getter never returns null, so the event's null check cannot throw
            // here.
            return new ThreatBlockDnsServersChangedEvent(configuration.DnsServers);
        }
    }
}
