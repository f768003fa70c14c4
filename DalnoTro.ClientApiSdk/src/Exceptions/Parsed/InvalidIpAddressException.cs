/*
 * Raised by ExceptionMapExtension for server error code 1008; status, headers, raw body and the
 * parsed Error are all held by the ParsedServerException base.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public class InvalidIpAddressException : ParsedServerException
    {
        public InvalidIpAddressException()
        {
        }
        
        public InvalidIpAddressException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, 
            Error error) : base(httpStatusCode, httpResponseHeaders, httpResponseBody, error)
        {
        }
    }
}
