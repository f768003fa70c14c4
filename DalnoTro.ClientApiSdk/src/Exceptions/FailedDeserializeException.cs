/*
 * Exception for a response body that could not be deserialized; ResponseBody holds the raw text,
 * and the parameterless constructor leaves it null.
 */
using System;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions
{
    [Serializable]
    public class FailedDeserializeException : ClientApiException
    {
        public FailedDeserializeException()
        {
        }
        
        public FailedDeserializeException(string message, Exception innerException, string responseBody) : base(message, innerException)
        {
            ResponseBody = responseBody;
        }

        public string ResponseBody { get; }
    }
}
