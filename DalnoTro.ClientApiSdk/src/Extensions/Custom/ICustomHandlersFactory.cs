using System.Net.Http;

namespace DalnoTro.ClientApiSdk.Extensions.Custom
{
    /// <summary>
    /// The class must implement this interface to pass handlers to HttpClientFactory.
    /// </summary>
    /// <example>
    /// This sample shows how to create the ICustomHandlersFactory. It contains retry/circuit breaker mechanism
    /// <code>
    /// private class RequestHandlersFactory : ICustomHandlersFactory
    /// {
    ///     public DelegatingHandler[] CreateNew()
    ///     {
    ///         return new[] { RecoverFromLogoutHandle(), RetryHandle(), CircuitBreakerHandle() };
    ///     }
    ///     
    ///     public HttpClientHandler CreateFinalMessageHandler()
    ///     {
    ///         return new HttpClientHandler
    ///         {
    ///             SslProtocols = System.Security.Authentication.SslProtocols.Tls12
    ///         };
    ///     }
    /// }
    /// </code>
    /// </example>
    public interface ICustomHandlersFactory
    {
        /// <summary>
        /// Create custom httpRequestHandlers
        /// </summary>
        /// <returns>Delegating handlers that will be applied on a httpClient</returns>
        /// <seealso cref="System.Net.Http.DelegatingHandler"/>
        DelegatingHandler[] CreateNew();

        /// <summary>
        /// Create custom httpClient class to set http options like encryption protocols or compression.
        /// </summary>
        /// <returns>httpClient</returns>
        /// <seealso cref="System.Net.Http.HttpClientHandler"/>
        HttpClientHandler CreateFinalMessageHandler();
    }
}
