/*
 * Internal connection states of the OpenVPN session, nine values ending with Unknown.
 */
namespace DalnoTro.OpenVPNNetworkSdk
{
    internal enum OpenVpnConnectionState
    {
        Disconnected,
        Disconnecting,
        Connected,
        Connecting,
        Waiting,
        Auth,
        GetConfig,
        AssignIp,
        Unknown
    }
}
