namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    public enum VpnTechnology
    {
        // IKEv2 VPN protocol
        IkeV2,

        // OpenVPN VPN over TCP protocol
        OpenTcp,

        // OpenVPN VPN over UDP protocol
        OpenUdp
    }
}
