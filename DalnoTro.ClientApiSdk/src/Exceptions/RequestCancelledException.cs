/*
 * Client API exception carrying only a message and an inner exception; DefaultRetryHandler does
 * not retry it.
 */
using System;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions
{
    [Serializable]
    public class RequestCancelledException : ClientApiException
    {
        public RequestCancelledException()
        {
        }
        
        public RequestCancelledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
