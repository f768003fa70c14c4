/*
 * Transport protocol choices for the OpenVPN connection: UDP or TCP.
 */
namespace DalnoTro.OpenVPNNetworkSdk
{
    public enum TransportProtocol
    {
        Udp,
        Tcp
    }
}
