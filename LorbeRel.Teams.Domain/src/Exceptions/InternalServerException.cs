/*
 * An UnparsedRemoteException whose message shows the response code, and which always has an inner
 * exception. For example, 500 gives "Internal server error, response code was 500". Every other
 * argument passes through unchanged.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public class InternalServerException : UnparsedRemoteException
    {
        public InternalServerException(Exception innerException,
            int responseCode,
            string responseBody,
            Dictionary<string, string> additionalInfo,
            Action<string, Exception> logAction)
            : base($"Internal server error, response code was {responseCode}",
                  innerException,
                  responseCode,
                  responseBody,
                  additionalInfo,
                  logAction)
        {
        }
    }
}
