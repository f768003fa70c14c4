using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using LorbeRel.Teams.VpnService.Vpn.Certificates;

namespace LorbeRel.Teams.Tests
{
    /// <summary>
    /// The machine's trusted roots, which the IKEv2 manager and the service's certificate store
    /// write the bundled root into.
    /// </summary>
    internal static class MachineRoots
    {
        /// <summary>
        /// The root as the service's certificate store loads it.
        /// </summary>
        public static X509Certificate2 BundledRoot() =>
            (X509Certificate2)typeof(CertificateStore).GetMethod("LoadRootCertificate", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

        public static bool Contains(X509Certificate2 certificate)
        {
            var found = false;
            With(store => found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0);
            return found;
        }

        public static void With(Action<X509Store> action)
        {
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                action(store);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
