// Stand-in for DotRas.RasEntry, RasNetworkProtocols and RasEntryOptions (DotRas.for.Win7 1.3.0):
// one phone book entry. Changes to an entry read from a book reach the book on Update.
using System;
using System.Net;

namespace DotRas
{
    public sealed class RasEntry
    {
        public RasEntry(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("The entry name is empty.", nameof(name));
            }

            Name = name;
        }

        public string Name { get; }

        public RasDevice Device { get; set; }

        public RasEntryType EntryType { get; set; }

        public RasVpnStrategy VpnStrategy { get; set; }

        public RasFramingProtocol FramingProtocol { get; set; }

        public RasEncryptionType EncryptionType { get; set; }

        public RasNetworkProtocols NetworkProtocols { get; private set; } = new RasNetworkProtocols();

        public RasEntryOptions Options { get; private set; } = new RasEntryOptions();

        public string PhoneNumber { get; set; }

        public IPAddress DnsAddress { get; set; } = IPAddress.Any;

        public IPAddress DnsAddressAlt { get; set; } = IPAddress.Any;

        internal RasPhoneBook Owner { get; set; }

        public static RasEntry CreateVpnEntry(string name, string serverAddress, RasVpnStrategy strategy, RasDevice device)
        {
            return new RasEntry(name)
            {
                PhoneNumber = serverAddress,
                VpnStrategy = strategy,
                Device = device,
                EntryType = RasEntryType.Vpn,
                FramingProtocol = RasFramingProtocol.Ppp,
                NetworkProtocols = { IPv6 = true }
            };
        }

        public bool Update()
        {
            if (Owner == null)
            {
                throw new InvalidOperationException("The entry does not belong to a phone book.");
            }

            Owner.Entries.Store(this);
            return true;
        }

        internal RasEntry Copy(RasPhoneBook owner)
        {
            var copy = (RasEntry) MemberwiseClone();
            copy.NetworkProtocols = new RasNetworkProtocols { IPv6 = NetworkProtocols.IPv6 };
            copy.Options = new RasEntryOptions { IPv6RemoteDefaultGateway = Options.IPv6RemoteDefaultGateway };
            copy.Owner = owner;
            return copy;
        }
    }

    public sealed class RasNetworkProtocols
    {
        public bool IPv6 { get; set; }
    }

    public sealed class RasEntryOptions
    {
        public bool IPv6RemoteDefaultGateway { get; set; }
    }
}
