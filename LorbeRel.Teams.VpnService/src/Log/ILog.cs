/*
 * A logging contract: Init sets a context label, and four severity methods each take an optional
 * message and exception.
 */
using System;

namespace LorbeRel.Teams.VpnService.Log
{
    public interface ILog
    {
        void Init(string context);

        void Info(string message = null, Exception exception = null);
        void Warn(string message = null, Exception exception = null);
        void Error(string message = null, Exception exception = null);
        void Fatal(string message = null, Exception exception = null);
    }
}
