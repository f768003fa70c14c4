using System.IO;
using System.Security.Cryptography.X509Certificates;
using DalnoTro.IkeV2NetworkSdk;
using LorbeRel.Teams.VpnService.Log;

namespace LorbeRel.Teams.VpnService.Vpn.Certificates
{
    public class CertificateStore : ICertificateStore
    {
        private readonly ILog _log;

        public CertificateStore(ILog log)
        {
            _log = log;
            _log.Init(nameof(CertificateStore));
        }

        /// <summary>
        /// Adds the root CA to the machine's trusted roots unless a certificate with its thumbprint
        /// is already there.
        /// </summary>
        public void EnsureCyberHopsRootCertificate()
        {
            var certificate = LoadRootCertificate();
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
                {
                    _log.Info($"Root certificate {certificate.Subject} is already trusted.");
                    return;
                }

                store.Add(certificate);
                _log.Info($"Root certificate {certificate.Subject} added to the trusted roots.");
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// The root CA of the OpenVPN config template, which the IKEv2 SDK carries as its embedded
        /// DalnoTroCA.der.
        /// </summary>
        private static X509Certificate2 LoadRootCertificate()
        {
            using (var stream = typeof(IkeV2VpnManager<>).Assembly.GetManifestResourceStream("DalnoTro.IkeV2NetworkSdk.DalnoTroCA.der"))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return new X509Certificate2(bytes.ToArray());
            }
        }
    }
}
