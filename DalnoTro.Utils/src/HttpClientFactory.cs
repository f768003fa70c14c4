using System;
using System.Net.Http;

namespace DalnoTro.Utils
{
    public static class HttpClientFactory
    {
        /// <summary>
        /// The first handler runs outermost; the final handler sends the request (a plain one when null).
        /// </summary>
        public static HttpClient Create(Uri baseAddress, HttpClientHandler finalHandler = null, params DelegatingHandler[] handlers)
        {
            HttpMessageHandler pipeline = finalHandler ?? new HttpClientHandler();
            for (var i = handlers.Length - 1; i >= 0; i--)
            {
                handlers[i].InnerHandler = pipeline;
                pipeline = handlers[i];
            }

            return new HttpClient(pipeline) { BaseAddress = baseAddress };
        }
    }
}
