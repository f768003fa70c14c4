// Stand-in for DotRas.RasException and DotRas.InvalidHandleException (DotRas.for.Win7 1.3.0):
// a failed RAS call and its RAS error code.
using System;

namespace DotRas
{
    public class RasException : Exception
    {
        public RasException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public class InvalidHandleException : ArgumentException
    {
        public InvalidHandleException(string message)
            : base(message)
        {
        }
    }
}
