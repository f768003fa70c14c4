/*
 * A RemoteErrorException subtype that only exists as a distinct type to catch. Both constructors
 * pass every value to the base unchanged, with or without an inner exception. The base keeps the
 * codes, error text and extra info, builds Message from the codes and logs afterwards.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class InvalidRenewTokenException : RemoteErrorException
    {
        public InvalidRenewTokenException(
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        public InvalidRenewTokenException(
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
