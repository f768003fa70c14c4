using System;
using System.Runtime.Serialization;

namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Root and base exception type for OpenVPN related exceptions.
    /// </summary>
    public class OpenVpnException : Exception
    {
        /// <summary>
        /// Construct exception.
        /// </summary>
        public OpenVpnException() { }

        /// <summary>
        /// Construct exception with message.
        /// </summary>
        /// <param name="message">message describing root cause.</param>
        public OpenVpnException(string message) : base(message) { }

        /// <summary>
        /// Construct exception with message and inner exception.
        /// </summary>
        /// <param name="message">message describing root cause.</param>
        /// <param name="innerException">inner exception representing original cause.</param>
        public OpenVpnException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Construct exception using <see cref="SerializationInfo"/>
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        protected OpenVpnException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
