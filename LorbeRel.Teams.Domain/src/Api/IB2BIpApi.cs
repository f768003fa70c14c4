/*
 * IP contract returning an IpInsight and an Expiring ThreatBlockConfiguration, each cancellable.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.ThreatBlock;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Domain.Api
{
    public interface IB2BIpApi
    {
        Task<IpInsight> GetIpInsight(CancellationToken cancellationToken = default);
        Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default);
    }
}
