/*
 * Message handler that sets HTTP Basic authorization from stored tokens, reading the storage anew
 * on each send so that a token saved by TokensRefreshHandler is picked up.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Extensions.Authentication
{
    internal class AuthenticationHandler<TTokens> : DelegatingHandler where TTokens : Tokens
    {
        private readonly Option<ITokensStorageExtension<TTokens>> _tokensStorageExtension;

        public AuthenticationHandler(Option<ITokensStorageExtension<TTokens>> tokensStorageExtension)
        {
            _tokensStorageExtension = tokensStorageExtension;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Cleared first, so a resent request or a caller-set header never keeps a stale value;
            // without storage or stored tokens the request goes out with no Authorization header.
            request.Headers.Authorization = null;

            if (_tokensStorageExtension.HasValue)
            {
                Option<TTokens> tokens = await _tokensStorageExtension.Value.GetTokens();
                if (tokens.HasValue)
                {
                    // The user name is the literal "token" and the password is the access token:
                    // token "abc" becomes "token:abc", sent as "Basic dG9rZW46YWJj".
                    request.Headers.Authorization = 
                        new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("token:" + tokens.Value.Token)));
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
