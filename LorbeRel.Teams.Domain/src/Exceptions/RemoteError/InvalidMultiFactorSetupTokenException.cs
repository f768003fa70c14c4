/*
 * Adds nothing to RemoteErrorException, so only its type separates it from the other remote
 * errors. The two constructors differ only in whether an inner exception is attached. Response
 * code, error code, error text and extra info all go to the base, which stores them before it
 * logs.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class InvalidMultiFactorSetupTokenException : RemoteErrorException
    {
        public InvalidMultiFactorSetupTokenException(
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        public InvalidMultiFactorSetupTokenException(
            Exception ex,
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(ex, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }
}
