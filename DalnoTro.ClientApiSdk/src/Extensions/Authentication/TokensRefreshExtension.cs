/*
 * Exchanges a refresh token for new tokens by posting a form to /v1/tokens/renew through a private
 * HttpClient. That client adds X-Identity, error mapping and timeouts but no authorization or
 * refresh handlers. An async lock serializes calls, and a result younger than two minutes is
 * returned without a request, so a burst of unauthorized responses can share one renewal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.NetworkExceptions;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Extensions.Authentication
{
    public class TokensRefreshExtension<TTokens> where TTokens : Tokens
    {
        public event EventHandler InvalidRefreshTokens;
        private readonly AsyncLock _asyncLock = new AsyncLock();

        private readonly HttpClient _httpClient;
        private readonly Configuration _configuration;
        /// <summary>
        /// Time and tokens of the last successful renewal; this starts as the default DateTime, so
        /// the first call always contacts the server.
        /// </summary>
        private (DateTime, TTokens) _lastResult;

        protected TokensRefreshExtension()
        {
            
        }

        public TokensRefreshExtension(Configuration configuration, ExceptionMapExtension exceptionMapExtension = null, 
            ICustomHandlersFactory customHandlersFactory = null)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            
            InvalidTokensExceptionHandler internalInvalidTokensExceptionHandler = new InvalidTokensExceptionHandler();
            internalInvalidTokensExceptionHandler.InvalidRefreshTokens +=
                (sender, e) => InvalidRefreshTokens?.Invoke(sender, e);
            
            // Custom handlers from the factory come first in the list, ahead of the four built-in
            // ones; with no factory, only the built-in handlers are used.
            _httpClient = HttpClientFactory.Create(
                new Uri(configuration.BaseApiUrl),
                customHandlersFactory?.CreateFinalMessageHandler(),
                (customHandlersFactory?.CreateNew() ?? new DelegatingHandler[] { })
                .Concat(new DelegatingHandler[]
                {
                    internalInvalidTokensExceptionHandler,
                    new XIdentityHandler(configuration),
                    new ExceptionMapHandler(exceptionMapExtension ?? new ExceptionMapExtension()),
                    new IndividualRequestNetworkExceptionHandler(configuration.IndividualRequestTimeoutInSeconds)
                })
                .ToArray()
            );
        }

        public virtual async Task<TTokens> RefreshTokens(TTokens oldTokens)
        {
            using (await _asyncLock.LockAsync())
            {
                // Example: a renewal at 10:00:00 and another call at 10:01:30 are 1.5 minutes
                // apart, so the cached tokens are returned and oldTokens is ignored.
                if ((DateTime.Now - _lastResult.Item1).TotalMinutes < 2)
                {
                    return _lastResult.Item2;
                }

                Dictionary<string, string> content = new Dictionary<string, string>{{"renew_token", oldTokens.RefreshToken}};
                if (_configuration.RefreshTokenDuration.HasValue)
                {
                    // The requested expiry is the current UTC time plus the configured duration,
                    // formatted with the API's date format and invariant culture.
                    content.Add("renew_expires_at", DateTime.UtcNow.Add(_configuration.RefreshTokenDuration.Value).ToString(ApiFormats.ClientApiFormats.DateTime, CultureInfo.InvariantCulture));
                }
                
                var message = await _httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/v1/tokens/renew"){
                    Content = new FormUrlEncodedContent(content)});

                DateTime now = DateTime.Now;
                // The cache is updated only after the response deserializes; a thrown error leaves
                // the previous result in place.
                _lastResult = (now, await new DefaultDeserializer<TTokens>().Deserialize(message));
                return _lastResult.Item2;
            }
        }
    }
}
