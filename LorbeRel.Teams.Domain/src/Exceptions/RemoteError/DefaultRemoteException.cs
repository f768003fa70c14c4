/*
 * A concrete RemoteErrorException that adds no state or behaviour. Both constructors pass the
 * response code, error code, error text and extra info straight to the base, and one also attaches
 * an inner exception. The base builds Message and ToString from these values and logs once they
 * are set.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class DefaultRemoteException : RemoteErrorException
    {
        public DefaultRemoteException(
            int? responseCode,
            int? errorCode,
            string errorMessage,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base(responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        public DefaultRemoteException(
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
