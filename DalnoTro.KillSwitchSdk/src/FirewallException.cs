/*
 * The exception KillSwitchManager throws when the firewall library fails to load, when a native
 * call fails or when the architecture is unsupported; it usually wraps the native cause or a
 * Win32Exception built from the code.
 */
using System;
using System.Runtime.Serialization;

namespace DalnoTro.KillSwitchSdk
{
    [Serializable]
    public class FirewallException : Exception
    {
        public FirewallException()
        {
        }

        public FirewallException(string message) : base(message)
        {
        }

        public FirewallException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected FirewallException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
