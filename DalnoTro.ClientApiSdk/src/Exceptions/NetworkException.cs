/*
 * Raised by IndividualRequestNetworkExceptionHandler when the HTTP call fails or hits its
 * per-request timeout; DefaultRetryHandler retries it.
 */
using System;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions
{
    [Serializable]
    public class NetworkException : ClientApiException
    {
        public NetworkException()
        {
        }
        
        public NetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
