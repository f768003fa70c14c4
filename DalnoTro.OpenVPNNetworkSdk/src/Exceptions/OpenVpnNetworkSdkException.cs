/*
 * Abstract base for the SDK's exceptions; subclasses supply a message and, optionally, the inner
 * exception that caused it.
 */
using System;

namespace DalnoTro.OpenVPNNetworkSdk.Exceptions
{
    public abstract class OpenVpnNetworkSdkException : Exception
    {
        protected OpenVpnNetworkSdkException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected OpenVpnNetworkSdkException(string message) : base(message)
        {
        }
    }
}
