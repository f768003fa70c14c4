/*
 * Handler that watches for InvalidRenewTokenException from the rest of the pipeline, raises
 * InvalidRefreshTokens, then rethrows so the caller still sees the failure; TokensRefreshExtension
 * forwards the event.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Exceptions.Parsed;

namespace DalnoTro.ClientApiSdk.Extensions.Authentication
{
    internal class InvalidTokensExceptionHandler : DelegatingHandler
    {
        public event EventHandler InvalidRefreshTokens;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch (InvalidRenewTokenException)
            {
                InvalidRefreshTokens?.Invoke(this, EventArgs.Empty);
                throw;
            }
        }
    }
}
