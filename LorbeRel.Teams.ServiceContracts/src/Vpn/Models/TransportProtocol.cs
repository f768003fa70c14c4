namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    public enum TransportProtocol
    {
        // The transport protocol is UDP
        Udp = 0,

        // The transport protocol is TCP
        Tcp = 1
    }
}
