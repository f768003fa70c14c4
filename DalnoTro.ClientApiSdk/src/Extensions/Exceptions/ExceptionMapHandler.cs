/*
 * Handler that lets successful responses through and, for failed ones, throws the exception that
 * ExceptionMapExtension chooses, returning the failed response itself only when no exception is
 * chosen.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.ClientApiSdk.Extensions.Exceptions
{
    internal class ExceptionMapHandler : DelegatingHandler
    {
        private readonly ExceptionMapExtension _exceptionMapExtension;

        public ExceptionMapHandler(ExceptionMapExtension exceptionMapExtension)
        {
            _exceptionMapExtension = exceptionMapExtension;
        }
        
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            if (response.IsSuccessStatusCode) return response;
            
            var exception = await _exceptionMapExtension.MapException(response);
            
            // Throwing here is what turns an HTTP error status into the typed exceptions that the
            // retry and token handlers catch.
            if(exception.HasValue)  throw exception.Value;
            
            return response;
        }
    }
}
