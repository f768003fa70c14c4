/*
 * A contract with one parameterless void operation that returns nothing.
 */
namespace LorbeRel.Teams.VpnService.Vpn.Certificates
{
    public interface ICertificateStore
    {
        void EnsureCyberHopsRootCertificate();
    }
}
