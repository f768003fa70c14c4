namespace DalnoTro.OpenVPNNetworkSdk.Exceptions
{
    /// <summary>
    /// Represents that operation systems is not supported by OpenVPN Network SDK
    /// </summary>
    public class PlatformNotSupportedOpenVpnSdkException : OpenVpnNetworkSdkException
    {
        /// <inheritdoc cref="OpenVpnNetworkSdkException" />
        public PlatformNotSupportedOpenVpnSdkException(string message) : base(message)
        {
        }
    }
}
