/*
 * Abstract root of the SDK's exceptions, so a single catch of this type covers network,
 * deserialization and HTTP response failures.
 */
using System;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions
{
    [Serializable]
    public abstract class ClientApiException : Exception
    {
        protected ClientApiException()
        {
        }
        
        protected ClientApiException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
