/*
 * Handler that stamps each request with an X-Identity header holding the configured identity
 * value.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.ClientApiSdk.Extensions.Authentication
{
    internal class XIdentityHandler : DelegatingHandler
    {
        private const string XIdentityHeader = "X-Identity";
        
        private readonly Configuration _configuration;
        
        public XIdentityHandler(Configuration configuration)
        {
            _configuration = configuration;
        }
        
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Removed before adding because Add appends, so a resent request would otherwise carry
            // two X-Identity values.
            request.Headers.Remove(XIdentityHeader);
            request.Headers.Add(XIdentityHeader, _configuration.Identity);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
