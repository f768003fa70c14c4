/*
 * A RemoteErrorException subtype with no state or behaviour of its own. Catch blocks can tell it
 * apart by type alone. Both constructors forward every value, with or without an inner exception,
 * to RemoteErrorException, which stores the values, formats Message and logs after storing them.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class InternalServerRemoteException : RemoteErrorException
    {
        public InternalServerRemoteException(
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        public InternalServerRemoteException(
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
