namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// Possible OpenVPN error types
    /// </summary>
    public enum OpenVpnErrorType
    {
        /// <summary>
        /// Wasn't able to recognize exact error type
        /// </summary>
        Other,
        /// <summary>
        /// Authentication with provided credentials error
        /// </summary>
        AuthenticationError,
        /// <summary>
        /// TAP-Windows Adapter device wasn't found or there was an error getting required permissions
        /// </summary>
        NoTapAdapterFound,
        /// <summary>
        /// Represents that host system architecture is not supported by OpenVPN. Supported architectures:
        /// <para>amd64 (support for x86_64 and amd64 is equivalent)</para>
        /// <para>x86</para>
        /// <para>ARM32.</para>
        /// </summary>
        UnsupportedArchitecture,
        /// <summary>
        /// A key or certificate in the connection configuration could not be read
        /// </summary>
        MalformedKey
    }
}
