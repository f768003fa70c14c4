/*
 * Reads the error body once, takes its "errors" object and follows one of three paths. A code in
 * B2BErrorCodes becomes a domain remote exception built by Map. Otherwise a 401 becomes the SDK's
 * UnauthorizedException, built from the same body. Any other response goes to the base mapping.
 * Map also writes any setup token it finds into the shared MfaSetupTokenStorage, which is the only
 * state this class changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Models;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorbeRel.Teams.Infrastructure.Api.Extensions
{
    /// <summary>
    /// Maps the business API's error codes to the domain's remote errors. The other fields of the
    /// "errors" object become the additional info; the multi-factor answers carry their token
    /// there. A 401 with any other code stays the SDK's UnauthorizedException, so the tokens are
    /// renewed and the request resent, and the remaining codes (such as the refused renew token)
    /// keep the SDK's mapping.
    /// </summary>
    public class B2BExceptionMapExtension : ExceptionMapExtension
    {
        /// <summary>
        /// Only these codes are mapped here. A body whose code is not listed falls through to the
        /// 401 check and then to the base mapping, even when it parsed.
        /// </summary>
        private static readonly HashSet<int> B2BErrorCodes = new HashSet<int>
        {
            1001, 1002, 1004, 1007, 1008, 1010, 1011, 1015, 1016, 1018, 1019, 1020, 1029, 1030, 1031,
            1032, 1033, 1035, 1036, 1037, 1039, 1040, 1041, 1042, 1044, 1145,
            301002, 301003, 301004, 301005, 301006, 301008, 301011, 301012, 301013, 301014, 301015,
            301016, 301017, 301018, 301019, 301022, 301023
        };

        private readonly ILog _log;
        private readonly MfaSetupTokenStorage _mfaSetupTokenStorage;

        public B2BExceptionMapExtension(ILog log, MfaSetupTokenStorage mfaSetupTokenStorage)
        {
            _log = log;
            _mfaSetupTokenStorage = mfaSetupTokenStorage;
        }

        public override async Task<Option<Exception>> MapException(HttpResponseMessage message)
        {
            var body = await message.Content.ReadAsStringAsync();
            // This is null when the body is not JSON or has no "errors" object. Then error below
            // is null too and the code check is skipped.
            var errors = ParseErrors(body);
            var error = (Error) errors?.ToObject(typeof(Error));

            if (error != null && B2BErrorCodes.Contains(error.Code))
            {
                // Example: errors {"code":1040,"message":"m","2fa_token":"t"} gives additionalInfo
                // {"2fa_token":"t"}; a nested object value would be kept as its JSON text.
                var additionalInfo = errors.Properties()
                    .Where(p => p.Name != "code" && p.Name != "message")
                    .ToDictionary(p => p.Name, p => p.Value.ToString());
                return Map((int) message.StatusCode, error, additionalInfo);
            }

            // Without a parsed error an empty Error is passed, so the SDK exception always carries
            // one.
            if (message.StatusCode == HttpStatusCode.Unauthorized)
                return new DalnoTro.ClientApiSdk.Exceptions.Parsed.UnauthorizedException(message.StatusCode, message.Headers, body, error ?? new Error());

            return await base.MapException(message);
        }

        private Exception Map(int responseCode, Error error, Dictionary<string, string> additionalInfo)
        {
            switch (error.Code)
            {
                case 1040:
                    // A missing field leaves mfaToken null, and the exception is still built.
                    additionalInfo.TryGetValue("2fa_token", out var mfaToken);
                    return new MustEnterMfaException(mfaToken, responseCode, error.Code, error.Message, additionalInfo, _log.Warn);
                case 1042:
                    // Kept for the setup calls, which the user makes before there is a session.
                    additionalInfo.TryGetValue("2fa_setup_token", out var mfaSetupToken);
                    // The storage is overwritten on every such answer, with null when the field is
                    // missing.
                    _mfaSetupTokenStorage.Token = mfaSetupToken;
                    return new MustSetupMfaException(mfaSetupToken, responseCode, error.Code, error.Message, additionalInfo, _log.Warn);
                case 1008:
                    return new InvalidMultiFactorTokenException(responseCode, error.Code, error.Message, additionalInfo, _log.Warn);
                case 301022:
                    return new InvalidMultiFactorSetupTokenException(responseCode, error.Code, error.Message, additionalInfo, _log.Warn);
                case 1044:
                case 1145:
                case 301016:
                    return new InvalidPhoneNumberException(responseCode, error.Code, error.Message, additionalInfo, _log.Warn);
                // Each remaining listed code, for example 1001, becomes the generic remote
                // exception.
                default:
                    return new DefaultRemoteException(responseCode, error.Code, error.Message, additionalInfo, _log.Warn);
            }
        }

        private static JObject ParseErrors(string body)
        {
            try
            {
                // The indexer gives null for a missing key and the as-cast gives null for a
                // non-object value. Only reader errors are caught, so any other exception
                // propagates.
                return JObject.Parse(body)["errors"] as JObject;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }
    }
}
