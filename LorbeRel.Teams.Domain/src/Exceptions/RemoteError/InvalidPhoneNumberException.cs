/*
 * Adds no fields or behaviour to RemoteErrorException; its type alone lets catch blocks single it
 * out. Each constructor forwards response code, error code, error text and extra info unchanged,
 * one also with an inner exception. Storing, message formatting and logging all happen in the
 * base.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class InvalidPhoneNumberException : RemoteErrorException
    {
        public InvalidPhoneNumberException(
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        public InvalidPhoneNumberException(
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
