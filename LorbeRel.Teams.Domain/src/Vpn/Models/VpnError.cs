/*
 * VPN failure categories; Other is value zero, so it is the default.
 */
namespace LorbeRel.Teams.Domain.Vpn.Models
{
    public enum VpnError
    {
        Other,
        AuthenticationError,
        CertificateMissingInSystem
    }
}
