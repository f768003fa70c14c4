/*
 * Built either from a plain message or from an inner exception whose message is taken over. In
 * both cases DomainException calls the log action during construction.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    public class SituationChangedWhileConfirmingException : DomainException
    {
        public SituationChangedWhileConfirmingException(string message, Action<string, Exception> logAction)
            : base(message, logAction)
        {
        }

        public SituationChangedWhileConfirmingException(Exception innerException, Action<string, Exception> logAction)
            : base(innerException, logAction)
        {
        }
    }
}
