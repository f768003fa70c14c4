/*
 * Carries a nullable Win32 error code alongside a message and an inner exception. The log action
 * runs in the base constructor, before Win32ErrorCode is assigned.
 */
using System;

namespace LorbeRel.Teams.Domain.Exceptions
{
    #nullable enable
    public class KillSwitchException : DomainException
    {
        public int? Win32ErrorCode;

        public KillSwitchException(string message, Exception innerException, int? win32ErrorCode, Action<string, Exception> logAction)
            : base(message, innerException, logAction)
        {
            Win32ErrorCode = win32ErrorCode;
        }
    }
    #nullable disable
}
