using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using DalnoTro.IkeV2NetworkSdk;

namespace LorbeRel.Teams.Tests
{
    /// <summary>
    /// The machine's trusted roots, which the IKEv2 manager and the service's certificate store
    /// write the bundled root into.
    /// </summary>
    internal static class MachineRoots
    {
        public static X509Certificate2 BundledRoot()
        {
            using (var stream = typeof(IkeV2VpnManager<>).Assembly.GetManifestResourceStream("DalnoTro.IkeV2NetworkSdk.DalnoTroCA.der"))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return new X509Certificate2(bytes.ToArray());
            }
        }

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
