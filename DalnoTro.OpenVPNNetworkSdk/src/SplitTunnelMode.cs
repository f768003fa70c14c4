namespace DalnoTro.OpenVPNNetworkSdk
{
    /// <summary>
    /// OpenVpn tun service route settings configuration
    /// </summary>
    public enum SplitTunnelMode
    {
        /// <summary>
        /// Specified domains will reach through VPN all other means that OpenVPN will not route anything but the specified domains.
        /// </summary>
        Inclusive,

        /// <summary>
        /// Specified domains will reach through default gateway all other means that through VPN.
        /// </summary>
        Exclusive
    }
}
