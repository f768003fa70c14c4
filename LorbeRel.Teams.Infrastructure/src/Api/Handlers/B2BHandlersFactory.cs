using System.Net.Http;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.Infrastructure.Api.Handlers
{
    /// <summary>
    /// The custom handlers of every API client: outermost the SDK errors become domain errors.
    /// The other clients then retry network and server failures; the sign-in client does not, so
    /// a sign-in fails at once rather than after minutes of retries.
    /// </summary>
    public class B2BHandlersFactory : ICustomHandlersFactory
    {
        private readonly ILog _log;
        private readonly bool _authenticationHandlers;

        public B2BHandlersFactory(ILog log, bool authenticationHandlers = false)
        {
            _log = log;
            _authenticationHandlers = authenticationHandlers;
        }

        public DelegatingHandler[] CreateNew()
        {
            return _authenticationHandlers
                ? new DelegatingHandler[] { new DomainExceptionsHandler(_log) }
                : new DelegatingHandler[] { new DomainExceptionsHandler(_log), new DefaultRetryHandler() };
        }

        public HttpClientHandler CreateFinalMessageHandler()
        {
            return new HttpClientHandler();
        }
    }
}
