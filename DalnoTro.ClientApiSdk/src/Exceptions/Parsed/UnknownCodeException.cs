/*
 * Raised by ExceptionMapExtension for any error code it has no case for; the parsed Error keeps
 * that code, so callers can still read it.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public class UnknownCodeException : ParsedServerException
    {
        public UnknownCodeException()
        {
        }
        
        public UnknownCodeException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, 
            Error error) : base(httpStatusCode, httpResponseHeaders, httpResponseBody, error)
        {
        }
    }
}
