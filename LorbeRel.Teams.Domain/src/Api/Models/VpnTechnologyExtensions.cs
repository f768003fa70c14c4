/*
 * Turns a VPN technology into one of two strings: a label for analytics or an identifier for
 * connection info. IkeV2, OpenUdp and OpenTcp get fixed texts. Any other value falls back to its
 * enum name, so a new technology does not throw but gets its raw name until a case is added.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public static class VpnTechnologyExtensions
    {
        public static string ToAnalyticsString(this VpnTechnology s)
        {
            switch (s)
            {
                case VpnTechnology.IkeV2:
                    return "IKEv2";
                case VpnTechnology.OpenUdp:
                    return "OpenVPN UDP";
                case VpnTechnology.OpenTcp:
                    return "OpenVPN TCP";
                default:
                    return s.ToString();
            }
        }

        public static string ToConnectionsInfoString(this VpnTechnology s)
        {
            switch (s)
            {
                case VpnTechnology.IkeV2:
                    return "ikev2-ipsec";
                case VpnTechnology.OpenUdp:
                    return "openvpn-udp";
                case VpnTechnology.OpenTcp:
                    return "openvpn-tcp";
                default:
                    return s.ToString();
            }
        }
    }
}
