/*
 * Raised by ExceptionMapExtension for server error code 2005; status, headers, body and the parsed
 * Error are kept by the ParsedServerException base class.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public class PasswordMustNotBeEmptyException : ParsedServerException
    {
        public PasswordMustNotBeEmptyException()
        {
        }
        
        public PasswordMustNotBeEmptyException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, 
            Error error) : base(httpStatusCode, httpResponseHeaders, httpResponseBody, error)
        {
        }
    }
}
