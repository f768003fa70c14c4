/*
 * Shared base for the API managers: each instance owns one HttpClient whose handler chain adds
 * token refresh, authentication, the identity header, exception mapping and per-request network
 * timeout handling after any custom handlers. Subclasses call Get or Send, and SendInternal sends
 * the request, deserializes the response and substitutes a new T when the result is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.NetworkExceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Managers
{
    public abstract class ManagerBase<TTokens> where TTokens : Tokens
    {
        private readonly HttpClient _httpClient;

        protected readonly Option<ITokensStorageExtension<TTokens>> TokensStorageExtension;

        protected ManagerBase(Configuration configuration, Uri baseAddress,
            ITokensStorageExtension<TTokens> tokensStorageExtension,
            TokensRefreshExtension<TTokens> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension = null,
            Extensions.Custom.ICustomHandlersFactory customHandlersFactory = null)
        {
            // A null factory yields no custom handlers. Custom handlers come before the built-in
            // ones in the array, and the factory's final message handler is passed separately.
            var customDelegatingHandlers = customHandlersFactory?.CreateNew() ?? new DelegatingHandler[0];
            TokensStorageExtension = tokensStorageExtension.ToOption();
            // A null refresh extension or configuration throws ArgumentNullException here, while a
            // null exception map extension is replaced by a default instance.
            _httpClient = HttpClientFactory.Create(baseAddress,
                customHandlersFactory?.CreateFinalMessageHandler(),
                customDelegatingHandlers.Concat(new DelegatingHandler[]
                {
                    new TokensRefreshHandler<TTokens>(TokensStorageExtension,
                        tokensRefreshExtension ?? throw new ArgumentNullException(nameof(tokensRefreshExtension))),
                    new AuthenticationHandler<TTokens>(TokensStorageExtension),
                    new XIdentityHandler(configuration ?? throw new ArgumentNullException(nameof(configuration))),
                    new ExceptionMapHandler(exceptionMapExtension ?? new ExceptionMapExtension()),
                    new IndividualRequestNetworkExceptionHandler(configuration.IndividualRequestTimeoutInSeconds)
                }).ToArray());

            // Timeout is handled by the `IndividualRequestNetworkExceptionHandler`.
            _httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }
        
        public IDeserializer<T> GetDeserializerFor<T>() => new DefaultDeserializer<T>();

        /// <summary>
        /// Serializes with the same settings used for reading, as UTF-8 with an application/json
        /// content type.
        /// </summary>
        public static HttpContent ConvertToHttpContent(object value)
        {
            return new StringContent(JsonConvert.SerializeObject(value, ApiFormats.ClientApiFormats.JsonSettings),
                Encoding.UTF8, "application/json");
        }

        protected Task<T> Send<T>(HttpRequestMessage requestMessage,
            IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            return SendInternal(requestMessage, deserializer, cancellationToken);
        }

        protected async Task<T> Get<T>(string relativeUri,
            IEnumerable<KeyValuePair<string, string>> queryParameters = null,
            IDeserializer<T> deserializer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // Setting Path replaces any path the base address carries rather than appending to it,
            // so relative URIs resolve from the host root.
            var builder = new UriBuilder(_httpClient.BaseAddress)
            {
                Path = relativeUri
            };
            // Null or empty parameters leave the query unset. FormUrlEncodedContent
            // percent-encodes each pair and joins the pairs with &, keeping repeated keys; for
            // example, key a with value b gives a=b.
            if (queryParameters?.Any() is true)
                using (var queryContent = new FormUrlEncodedContent(queryParameters))
                {
                    builder.Query = await queryContent.ReadAsStringAsync();
                }

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, builder.Uri);
            return await SendInternal(requestMessage, deserializer, cancellationToken);
        }

        private async Task<T> SendInternal<T>(HttpRequestMessage requestMessage,
            IDeserializer<T> deserializer,
            CancellationToken cancellationToken) where T : class
        {
            var response = await _httpClient.SendAsync(requestMessage, cancellationToken);
            // No status check happens here; the response goes straight to the caller's
            // deserializer or to a new DefaultDeserializer<T>.
            var entity = await (deserializer ?? GetDeserializerFor<T>()).Deserialize(response);
            // A null result, for example from a JSON null body, is replaced by a new T, which
            // needs a public parameterless constructor.
            return entity ?? Activator.CreateInstance<T>();
        }
    }
}
