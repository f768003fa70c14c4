using System;
using System.Runtime.Serialization;

namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Occurs when some problem with the provided openVPN configuration occurred.
    /// </summary>
    public class OpenVpnConfigValidationException : OpenVpnException
    {
        /// <summary>
        /// Construct exception.
        /// </summary>
        public OpenVpnConfigValidationException() {}

        /// <summary>
        /// Construct exception with message.
        /// </summary>
        /// <param name="message">message describing root cause.</param>
        public OpenVpnConfigValidationException(string message) : base(message) {}

        /// <summary>
        /// Construct exception with message and inner exception.
        /// </summary>
        /// <param name="message">message describing root cause.</param>
        /// <param name="innerException">inner exception representing original cause.</param>
        public OpenVpnConfigValidationException(string message, Exception innerException) : base(message, innerException) {}

        /// <summary>
        /// Construct exception using <see cref="SerializationInfo"/>
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        protected OpenVpnConfigValidationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
