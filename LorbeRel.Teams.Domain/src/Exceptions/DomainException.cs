/*
 * Base for the domain exceptions. Each constructor that takes a log action calls it with Message
 * and the new instance, so creating an exception also logs it. That call runs before any subclass
 * constructor body, so subclasses with their own fields pass a no-op here and log after setting
 * them. The parameterless constructor logs nothing.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public abstract class DomainException : Exception
    {
        protected DomainException()
        {
        }

        protected DomainException(string message, Action<string, Exception> logAction) : base(message)
        {
            logAction.Invoke(Message, this);
        }

        protected DomainException(Exception innerException, Action<string, Exception> logAction) : base(innerException.Message, innerException)
        {
            logAction.Invoke(Message, this);
        }

        protected DomainException(string message, Exception innerException, Action<string, Exception> logAction) : base(message, innerException)
        {
            logAction.Invoke(Message, this);
        }
    }
}
