/*
 * Fetches server bundles from BaseApiUrl: a recommended bundle, filtered by an optional IPv4
 * address and VPN protocols, and the full bundle list. Each call has a non-generic overload for
 * the default models, and the generic versions let callers deserialize into their own types
 * through Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Managers.ServerBundles
{
    public class ServerBundlesManager<TTokens> : ManagerBase<TTokens> where TTokens : Tokens
    {
        public ServerBundlesManager(Configuration configuration,
            ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension = null,
            ICustomHandlersFactory customHandlersFactory = null) : base(configuration,
            new Uri(configuration.BaseApiUrl),
            tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        public Task<ServersBundle> GetRecommendedBundle(VpnProtocol[] protocolFilter = null,
            System.Net.IPAddress ip = null,
            IDeserializer<ServersBundle> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            return GetRecommendedBundle<ServersBundle>(protocolFilter, ip, deserializer, cancellationToken);
        }

        public async Task<T> GetRecommendedBundle<T>(VpnProtocol[] protocolFilter = null, System.Net.IPAddress ip = null,
            IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // Only IPv4 is accepted; an IPv6 address throws NotSupportedException with the message
            // InterNetworkV6. A null ip skips this check and sends no ip parameter.
            if (ip != null && ip.AddressFamily != AddressFamily.InterNetwork)
                throw new NotSupportedException(ip.AddressFamily.ToString());
            // ReSharper disable once StringLiteralTypo
            return await Get<T>("/v1/users/current/servers/bundles/recommendations",
                queryParameters: CreateRecommendedBundleQueryParams(protocolFilter, ip),
                deserializer: deserializer, cancellationToken: cancellationToken);
        }

        public Task<IEnumerable<ServersBundle>> GetBundles(IDeserializer<ServersBundle> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            return GetBundles<ServersBundle>(null, cancellationToken);
        }

        /// <summary>
        /// The server returns a list, so the deserializer works on IEnumerable&lt;T&gt; rather than
        /// on single items.
        /// </summary>
        public async Task<IEnumerable<T>> GetBundles<T>(IDeserializer<IEnumerable<T>> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // ReSharper disable once StringLiteralTypo
            return await Get<IEnumerable<T>>("/v1/users/current/servers/bundles", deserializer: deserializer,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Builds a list of pairs rather than a dictionary, because every protocol adds a pair
        /// under the same filters key; null or empty input adds nothing. Example: an ip with two
        /// protocols yields three pairs, one ip and two filter entries.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> CreateRecommendedBundleQueryParams(
            VpnProtocol[] protocolFilter,
            System.Net.IPAddress ip)
        {
            var list = new List<KeyValuePair<string, string>>();
            if (ip != null)
                // ReSharper disable once StringLiteralTypo
                list.Add(new KeyValuePair<string, string>("ip", ip.ToString()));
            // Each protocol is serialized with the shared JSON settings and its surrounding quotes
            // are trimmed. A value serialized as a JSON string is therefore sent bare, while a
            // numeric one passes through unchanged.
            if (protocolFilter?.Length > 0)
                list.AddRange(protocolFilter.Select(p => new KeyValuePair<string, string>(
                    // ReSharper disable once StringLiteralTypo
                    "filters[technology.identifier][]",
                    JsonConvert.SerializeObject(p, ClientApiFormats.JsonSettings).Trim('"'))));
            return list;
        }
    }
}
