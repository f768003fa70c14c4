/*
 * A distinct RemoteErrorException type with nothing of its own, so handlers can catch this case
 * separately. Both constructors forward response code, error code, error text and extra info, one
 * also with an inner exception. RemoteErrorException stores them, formats Message as "Error code
 * (response)" and then logs.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class UnauthorizedException : RemoteErrorException
    {
        public UnauthorizedException(
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        public UnauthorizedException(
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
