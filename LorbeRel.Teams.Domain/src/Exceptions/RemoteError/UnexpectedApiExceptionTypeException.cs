/*
 * Wraps an unexpected exception, reusing its message, and logs itself through DomainException when
 * it is created.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions.RemoteError
{
    public class UnexpectedApiExceptionTypeException : DomainException
    {
        public UnexpectedApiExceptionTypeException(Exception innerException, Action<string, Exception> logAction)
            : base(innerException, logAction)
        {
        }
    }
}
