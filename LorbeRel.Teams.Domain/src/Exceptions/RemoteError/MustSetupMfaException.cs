/*
 * Carries an MFA setup token alongside the usual remote-error values. The base constructor logs
 * before MfaSetupToken is assigned. Neither Message nor ToString includes the token, so it reaches
 * callers only through the property.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class MustSetupMfaException : RemoteErrorException
    {
        public MustSetupMfaException(
            string mfaSetupToken,
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
            MfaSetupToken = mfaSetupToken;
        }

        public string MfaSetupToken { get; }
    }
}
