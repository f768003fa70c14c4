using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;

namespace DalnoTro.ClientApiSdk.Managers.Ip
{
    /// <summary>
    /// IP insight queries against the API base address.
    /// </summary>
    public class IpManager<TTokens> : ManagerBase<TTokens> where TTokens : Tokens
    {
        public IpManager(Configuration configuration, ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension = null,
            ICustomHandlersFactory customHandlersFactory = null) : base(configuration,
            new Uri(configuration.BaseApiUrl), tokensStorageExtension,
            tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        /// <param name="ip">
        ///     Optional IP address (only IPv4 version in this version of client).<br />
        ///     If not provided automatically selected by IP address of this query source.
        /// </param>
        public Task<IpInsights> GetIpInsights(System.Net.IPAddress ip = null, IDeserializer<IpInsights> deserializer = null,
            CancellationToken cancellationToken = default)
        {
            return GetIpInsights<IpInsights>(ip, deserializer, cancellationToken);
        }

        /// <param name="ip">
        ///     Optional IP address (only IPv4 version in this version of client).<br />
        ///     If not provided automatically selected by IP address of this query source.
        /// </param>
        public async Task<T> GetIpInsights<T>(System.Net.IPAddress ip = null, IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // Rejects IPv6 before building the request, matching the IPv4-only note above.
            if (ip != null && ip.AddressFamily != AddressFamily.InterNetwork)
                throw new NotSupportedException(ip.AddressFamily.ToString());
            // With no ip the query stays empty, so the server uses the caller's source address.
            var queryParameters = new Dictionary<string, string>();
            if (ip != null)
                // ReSharper disable once StringLiteralTypo
                queryParameters.Add("ip", ip.ToString());
            return await Get("/v1/users/current/insights", queryParameters, deserializer, cancellationToken);
        }
    }
}
