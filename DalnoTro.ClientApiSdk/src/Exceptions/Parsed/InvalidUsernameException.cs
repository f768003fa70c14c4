/*
 * Raised by ExceptionMapExtension for server error code 1007; the failed response's status,
 * headers, body and parsed Error live in ParsedServerException.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using DalnoTro.ClientApiSdk.Models;
using Newtonsoft.Json;

namespace DalnoTro.ClientApiSdk.Exceptions.Parsed
{
    [Serializable]
    public class InvalidUsernameException : ParsedServerException
    {
        public InvalidUsernameException()
        {
        }
        
        public InvalidUsernameException(HttpStatusCode httpStatusCode, HttpResponseHeaders httpResponseHeaders, string httpResponseBody, 
            Error error) : base(httpStatusCode, httpResponseHeaders, httpResponseBody, error)
        {
        }
    }
}
