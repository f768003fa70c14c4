using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.ServerBundles;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Infrastructure.Api.Deserializers;
using LorbeRel.Teams.Infrastructure.Api.Models;

namespace LorbeRel.Teams.Infrastructure.Api
{
    /// <summary>
    /// Loads the user's server bundles as shared and private gateways, optionally for a location.
    /// </summary>
    public class B2BGatewaysApi : ServerBundlesManager<TokensWith2Fa>, IB2BGatewaysApi
    {
        private readonly ILog _log;

        public B2BGatewaysApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory,
            ILog log)
            : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
        }

        /// <summary>
        /// Sends no query, so the bundles are not tied to a location.
        /// </summary>
        public Task<Expiring<List<Gateway>>> Get(CancellationToken cancellationToken = default)
        {
            return Get<Expiring<List<Gateway>>>("/v1/users/current/servers/bundles", null,
                new ServerBundlesDeserializer(_log), cancellationToken);
        }

        /// <summary>
        /// InvariantCulture keeps a period as the decimal mark; under a comma culture, 52.5 would
        /// otherwise be sent as "52,5".
        /// </summary>
        public Task<Expiring<List<Gateway>>> Get(GeoCoordinate geoCoordinate, CancellationToken cancellationToken = default)
        {
            // Both overloads use the same path and deserializer and differ only in the query.
            return Get<Expiring<List<Gateway>>>("/v1/users/current/servers/bundles", new Dictionary<string, string>
                {
                    {"latitude", geoCoordinate.Latitude.ToString(CultureInfo.InvariantCulture)},
                    {"longitude", geoCoordinate.Longitude.ToString(CultureInfo.InvariantCulture)}
                }, new ServerBundlesDeserializer(_log), cancellationToken);
        }
    }
}
