/*
 * Turns a failed HTTP response into an SDK exception: the body is read as text, its "errors"
 * property is parsed into an Error, and the Error's code picks the exception type. Bodies that are
 * not JSON or lack that property become InternalServerException. MapException is virtual, so a
 * subclass can return no exception and let ExceptionMapHandler pass the response through.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Exceptions;
using DalnoTro.ClientApiSdk.Exceptions.Parsed;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoTro.ClientApiSdk.Extensions.Exceptions
{
    public class ExceptionMapExtension
    {
        public virtual async Task<Option<System.Exception>> MapException(HttpResponseMessage message)
        {
            string body = await message.Content.ReadAsStringAsync();
            Error error = ParseError(body);
            
            // Any failed status, 4xx included, ends up here when no Error was parsed, and so it
            // becomes a type that DefaultRetryHandler retries.
            if (error == null) return new InternalServerException(message.StatusCode, message.Headers, body);
            
            return Map(error, message.StatusCode, message.Headers, body);
        }
            
        private static Option<System.Exception> Map(Error error, HttpStatusCode messageStatusCode, HttpResponseHeaders messageHeaders, string body)
        {
            // Codes 1001 and 1003 feed the token handlers: UnauthorizedException triggers a
            // renewal in TokensRefreshHandler, and InvalidRenewTokenException makes
            // InvalidTokensExceptionHandler raise its event. Code 1100 maps to an
            // InternalServerException subtype and is therefore retried.
            switch (error.Code)
            {
                case 1000:
                    return new MandatoryParameterMissingException(messageStatusCode, messageHeaders, body, error);
                case 1001:
                    return new UnauthorizedException(messageStatusCode, messageHeaders, body, error);
                case 1002:
                    return new InvalidAuthorizationHeaderException(messageStatusCode, messageHeaders, body, error);
                case 1003:
                    return new InvalidRenewTokenException(messageStatusCode, messageHeaders, body, error);
                case 1004:
                    return new InvalidXIdentityException(messageStatusCode, messageHeaders, body, error);
                case 1005:
                    return new InvalidPasswordException(messageStatusCode, messageHeaders, body, error);
                case 1006:
                    return new UserAlreadyExistsException(messageStatusCode, messageHeaders, body, error);
                case 1007:
                    return new InvalidUsernameException(messageStatusCode, messageHeaders, body, error);
                case 1008:
                    return new InvalidIpAddressException(messageStatusCode, messageHeaders, body, error);
                case 1009:
                    return new InvalidRenewTokenDateException(messageStatusCode, messageHeaders, body, error);
                case 1010:
                    return new IpAddressLocationNotDeterminedException(messageStatusCode, messageHeaders, body, error);
                case 1011:
                    return new UnableToFindRecommendedBundleException(messageStatusCode, messageHeaders, body, error);
                case 1015:
                    return new InvalidEmailException(messageStatusCode, messageHeaders, body, error);
                case 1100:
                    return new ParsedInternalServerException(messageStatusCode, messageHeaders, body, error);
                case 2004:
                    return new UsernameMustNotBeEmptyException(messageStatusCode, messageHeaders, body, error);
                case 2005:
                    return new PasswordMustNotBeEmptyException(messageStatusCode, messageHeaders, body, error);
                // Any code not listed, e.g. 1012 or 2000, still keeps its parsed Error in
                // UnknownCodeException.
                default:
                    return new UnknownCodeException(messageStatusCode, messageHeaders, body, error);
            }
        }
        
        private Error ParseError(string body)
        {
            try
            {
                // The null-conditional steps make a missing "errors" property yield null; only
                // JsonReaderException is caught, so other parse or conversion errors escape
                // MapException.
                return (Error) JObject.Parse(body)?["errors"]?.ToObject(typeof(Error));
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }
    }
}
