/*
 * Abstract base for failures that came back as an HTTP response; it keeps the status code, headers
 * and body text for the caller to inspect.
 */
using System;
using System.Net;
using System.Net.Http.Headers;

namespace DalnoTro.ClientApiSdk.Exceptions
{
    [Serializable]
    public abstract class HttpResponseException : ClientApiException
    {
        protected HttpResponseException()
        {
        }
        
        protected HttpResponseException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody)
        {
            HttpStatusCode = httpStatusCode;
            HttpResponseHeaders = httpResponseHeaders;
            HttpResponseBody = httpResponseBody;
        }
        
        public HttpStatusCode HttpStatusCode { get; }
        public HttpResponseHeaders HttpResponseHeaders { get; }
        public string HttpResponseBody { get; }
        /// <summary>
        /// Built from the status and body only, e.g. status 503 with body "down" reads
        /// "HttpStatusCode 503: down".
        /// </summary>
        public override string Message => $"HttpStatusCode {(int)HttpStatusCode}: {HttpResponseBody}";
    }
}
