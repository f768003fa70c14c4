/*
 * Reuses the inner exception's message and logs itself through DomainException as soon as it is
 * constructed.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public class ServiceNotRunningException : DomainException
    {
        public ServiceNotRunningException(Exception innerException, Action<string, Exception> logAction)
            : base(innerException, logAction)
        {
        }
    }
}
