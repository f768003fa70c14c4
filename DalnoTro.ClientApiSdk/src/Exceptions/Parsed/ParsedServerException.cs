/*
 * Abstract base for server errors whose JSON body parsed into an Error, which
 * ExceptionMapExtension maps by code to one of the subclasses.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public abstract class ParsedServerException : HttpResponseException
    {
        public Error ParsedError;

        protected ParsedServerException()
        {
        }

        protected ParsedServerException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, Error error) 
            : base(httpStatusCode, httpResponseHeaders, httpResponseBody)
        {
            // A null error is rejected here so that Message can read ParsedError.
            ParsedError = error ?? throw new ArgumentNullException(nameof(error));
        }
        
        /// <summary>
        /// E.g. code 1001, message "expired", status 401 gives "Server returned error 1001:
        /// expired. HttpStatusCode 401."
        /// </summary>
        public override string Message => $"Server returned error {ParsedError.Code}: {ParsedError.Message}. HttpStatusCode {(int)HttpStatusCode}.";
    }
}
