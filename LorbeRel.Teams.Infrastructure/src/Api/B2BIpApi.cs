using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.Ip;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.ThreatBlock;
using LorbeRel.Teams.Infrastructure.Api.Deserializers;
using LorbeRel.Teams.Infrastructure.Api.Models;
using IpInsights = DalnoTro.ClientApiSdk.Models.IpInsights;

namespace LorbeRel.Teams.Infrastructure.Api
{
    /// <summary>
    /// Insights on the address the API sees this machine at, and the threat-blocking DNS servers.
    /// </summary>
    public class B2BIpApi : IpManager<TokensWith2Fa>, IB2BIpApi
    {
        private readonly ILog _log;

        public B2BIpApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory,
            ILog log)
            : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
        }

        public async Task<IpInsight> GetIpInsight(CancellationToken cancellationToken = default)
        {
            var insights = await GetIpInsights(null, new DefaultExceptionMapDeserializer<IpInsights>(_log), cancellationToken);
            // Without a parsed location, Coordinates is None rather than a default coordinate.
            var location = insights.LocationParsed;
            // A missing Protected flag counts as not protected.
            return new IpInsight
            {
                Coordinates = location.HasValue
                    ? new System.Device.Location.GeoCoordinate(location.Value.Latitude, location.Value.Longitude)
                    : Option<System.Device.Location.GeoCoordinate>.None,
                CountryCode = insights.CountryCode,
                IsProtected = insights.Protected ?? false,
                Ip = insights.Ip
            };
        }

        public async Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default)
        {
            // The data comes wrapped with its expiry; ExpiresAt is passed on unchanged below.
            var dns = await Get<Expiring<ThreatBlockDns>>("/v1/users/current/dns-servers", null,
                new ExpiringDataDeserializer<ThreatBlockDns>(_log), cancellation);
            // IpParser gives None for a missing or malformed address, so one bad DNS entry leaves
            // only that server empty and does not fail the call.
            return new Expiring<ThreatBlockConfiguration>
            {
                ExpiresAt = dns.ExpiresAt,
                Data = new ThreatBlockConfiguration
                {
                    DnsServers = new DnsServers
                    {
                        PrimaryDns = IpParser.Parse(dns.Data.PrimaryDns),
                        SecondaryDns = IpParser.Parse(dns.Data.SecondaryDns)
                    }
                }
            };
        }
    }
}
