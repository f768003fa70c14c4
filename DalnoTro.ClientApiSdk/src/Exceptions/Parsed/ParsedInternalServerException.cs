/*
 * Exception for server error code 1100; it derives from InternalServerException rather than
 * ParsedServerException so DefaultRetryHandler retries it, and so it repeats the ParsedError
 * field, null check and Message.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public class ParsedInternalServerException : InternalServerException
    {
        public Error ParsedError;
        
        public ParsedInternalServerException()
        {
        }
        
        public ParsedInternalServerException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, 
            Error error) : base(httpStatusCode, httpResponseHeaders, httpResponseBody)
        {
            ParsedError = error ?? throw new ArgumentNullException(nameof(error));
        }
        
        /// <summary>
        /// Replaces the status-and-body Message, e.g. "Server returned error 1100: failed.
        /// HttpStatusCode 500."
        /// </summary>
        public override string Message => $"Server returned error {ParsedError.Code}: {ParsedError.Message}. HttpStatusCode {(int)HttpStatusCode}.";
    }
}
