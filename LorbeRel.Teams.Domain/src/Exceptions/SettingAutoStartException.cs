/*
 * Two constructors let callers give either a plain message or an inner exception whose message is
 * reused. Both log through DomainException when the exception is created.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public class SettingAutoStartException : DomainException
    {
        public SettingAutoStartException(string message, Action<string, Exception> logAction)
            : base(message, logAction)
        {
        }

        public SettingAutoStartException(Exception innerException, Action<string, Exception> logAction)
            : base(innerException, logAction)
        {
        }
    }
}
