/*
 * Wraps the given text in a "Got NULL from api (...)" message and logs it on construction.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public class ApiNullResultException : DomainException
    {
        public ApiNullResultException(string message, Action<string, Exception> logAction)
            : base($"Got NULL from api ({message})", logAction)
        {
        }
    }
}
