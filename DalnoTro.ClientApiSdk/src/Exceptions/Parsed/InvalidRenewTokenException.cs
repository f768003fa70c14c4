/*
 * Raised by ExceptionMapExtension for server error code 1003; InvalidTokensExceptionHandler
 * catches it to raise InvalidRefreshTokens, after which TokensRefreshHandler deletes the stored
 * tokens.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public class InvalidRenewTokenException : ParsedServerException
    {
        public InvalidRenewTokenException()
        {
        }
        
        public InvalidRenewTokenException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, 
            Error error) : base(httpStatusCode, httpResponseHeaders, httpResponseBody, error)
        {
        }
    }
}
