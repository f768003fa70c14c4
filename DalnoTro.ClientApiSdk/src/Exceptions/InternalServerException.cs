/*
 * Raised by ExceptionMapExtension when a failed response has no parsable errors object in its
 * body; DefaultRetryHandler retries this type and its subclasses.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
namespace DalnoTro.ClientApiSdk.Exceptions
{
    [Serializable]
    public class InternalServerException : HttpResponseException
    {
        public InternalServerException()
        {
        }
        
        public InternalServerException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody) 
            : base(httpStatusCode, httpResponseHeaders, httpResponseBody)
        {
        }
    }
}
