/*
 * Raised by ExceptionMapExtension for server error code 1001; TokensRefreshHandler catches it to
 * renew the stored tokens and resend the request once.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public class UnauthorizedException : ParsedServerException
    {
        public UnauthorizedException()
        {
        }
        
        public UnauthorizedException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, 
            Error error) : base(httpStatusCode, httpResponseHeaders, httpResponseBody, error)
        {
        }
    }
}
