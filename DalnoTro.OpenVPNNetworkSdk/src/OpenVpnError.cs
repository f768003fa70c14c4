using System;

namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Class representing all needs for representing an error thrown from OpenVPN.
    /// </summary>
    public class OpenVpnError
    {
        /// <summary>
        /// Constructs new instance of the error.
        /// </summary>
        /// <param name="errorType">Type of the error.</param>
        /// <param name="errorMessage">Human-readable error message warning low-level.</param>
        public OpenVpnError(OpenVpnErrorType errorType, string errorMessage)
        {
            // errorType is an enum and is stored unchecked. Only the message is required to be
            // non-null.
            ErrorType = errorType;
            ErrorMessage = errorMessage ?? throw new ArgumentNullException(nameof(errorMessage));
        }

        /// <summary>
        /// Error's classification for automatic error handling: i.e. retries.
        /// </summary>
        public OpenVpnErrorType ErrorType { get; }

        /// <summary>
        /// Human-readable error message warning low-level.
        /// </summary>
        public string ErrorMessage { get; }
    }
}
