/*
 * Keeps the given message as is and logs it through DomainException when it is created.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public class NoValidServersException : DomainException
    {
        public NoValidServersException(string message, Action<string, Exception> logAction)
            : base(message, logAction)
        {
        }
    }
}
