/*
 * Handler that recovers from UnauthorizedException by renewing the stored tokens through
 * TokensRefreshExtension, saving them, and sending the same request once more. It also subscribes
 * to the extension's InvalidRefreshTokens event, so stored tokens are deleted when the server
 * rejects the renew token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Exceptions.Parsed;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;

namespace DalnoTro.ClientApiSdk.Extensions.Authentication
{
    internal class TokensRefreshHandler<TTokens> : DelegatingHandler where TTokens : Tokens
    {
        private readonly TokensRefreshExtension<TTokens> _tokensRefreshExtension;
        private readonly Option<ITokensStorageExtension<TTokens>> _tokensStorageExtension;

        public TokensRefreshHandler(Option<ITokensStorageExtension<TTokens>> tokensStorageExtension, TokensRefreshExtension<TTokens> tokensRefreshExtension)
        {
            _tokensStorageExtension = tokensStorageExtension;
            _tokensRefreshExtension = tokensRefreshExtension;
            _tokensRefreshExtension.InvalidRefreshTokens += OnInvalidRefreshTokens;
        }
 
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch (UnauthorizedException)
            {
                // There is only one retry: if the resend is also unauthorized, that exception
                // propagates, and when there is no storage or no stored tokens the original
                // exception is rethrown.
                if (await RenewTokens())
                {
                    return await base.SendAsync(request, cancellationToken);
                }
                
                throw;
            }
        }

        private async Task<bool> RenewTokens()
        {
            if (!_tokensStorageExtension.HasValue) return false;
            
            Option<TTokens> lastTokens = await _tokensStorageExtension.Value.GetTokens();
            if(!lastTokens.HasValue) return false;
            
            // Renewal errors, such as InvalidRenewTokenException or NetworkException, propagate
            // out of the catch block in place of the original exception.
            TTokens newTokens = await _tokensRefreshExtension.RefreshTokens(lastTokens.Value);
            await _tokensStorageExtension.Value.SetTokens(newTokens);

            return true;
        }

        /// <summary>
        /// As an event callback this runs as async void, so whoever raised the event does not await
        /// the deletion.
        /// </summary>
        private async void OnInvalidRefreshTokens(object sender, EventArgs e)
        {
            if (_tokensStorageExtension.HasValue)
            {
                await _tokensStorageExtension.Value.DeleteTokens();
            }
        }
    }
}
