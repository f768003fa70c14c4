namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    public enum VpnError
    {
        // Other VPN error
        Other,

        // VPN authentication error
        AuthenticationError,

        // Mandatory certificate missing in system
        CertificateMissingInSystem,

        // The key of the connection config is malformed
        MalformedKey,
    }

}
