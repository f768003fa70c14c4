using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Exceptions;

namespace DalnoTro.ClientApiSdk.Extensions.NetworkExceptions
{
    public class IndividualRequestNetworkExceptionHandler : DelegatingHandler
    {
        private readonly TimeSpan _requestTimeout;

        public IndividualRequestNetworkExceptionHandler(int timeoutInSeconds)
        {
            _requestTimeout = TimeSpan.FromSeconds(timeoutInSeconds);
        }
        
        /// <summary>
        /// Wraps each attempt in its own timeout, so a timeout surfaces as NetworkException while
        /// cancellation by the caller still surfaces as the original OperationCanceledException.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken externalToken)
        {
            // A new source per call, so each retry gets a fresh timeout window of the configured
            // number of seconds.
            using CancellationTokenSource localTimeoutTokenSource = new CancellationTokenSource(_requestTimeout);
            try
            {
                using CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(localTimeoutTokenSource.Token, externalToken);
                HttpResponseMessage response = await base.SendAsync(request, linkedCts.Token);
                // Buffers the body before returning, so later handlers that read the content, such
                // as the error mapper, read it from memory. The body has the same time limit and
                // cancellation as the headers: a body that stalls is given up and its response
                // disposed.
                var buffering = response.Content.LoadIntoBufferAsync();
                if (await Task.WhenAny(buffering, Task.Delay(Timeout.Infinite, linkedCts.Token)) != buffering)
                {
                    response.Dispose();
                    linkedCts.Token.ThrowIfCancellationRequested();
                }

                await buffering;
                return response;
            }
            catch (Exception e) when (e is HttpRequestException || (e is OperationCanceledException && localTimeoutTokenSource.IsCancellationRequested))
            {
                throw new NetworkException(e.Message, e);
            }
        }
    }
}
