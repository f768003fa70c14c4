/*
 * A remote error that also carries an MFA token for the caller to use afterwards. The log action
 * runs inside the base constructor, before MfaToken is assigned. The token is not part of Message
 * or ToString.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class MustEnterMfaException : RemoteErrorException
    {
        public MustEnterMfaException(
            string mfaToken,
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
            MfaToken = mfaToken;
        }

        public string MfaToken { get; }
    }
}
