/*
 * Holds an immutable VPN connection description (host, credentials, a caller-chosen tag and two
 * DNS addresses) and compares instances by value across all six. The constructor rejects a blank
 * host and turns null credentials into empty strings and null DNS addresses into IPAddress.Any.
 * Because of that, Equals and GetHashCode can call members directly, and only Tag needs null
 * handling.
 */
using System;
using System.Net;

namespace DalnoTro.IkeV2NetworkSdk
{
    public class IkeV2VpnConnectionConfig<T>
        : IEquatable<IkeV2VpnConnectionConfig<T>>
        where T : class, IEquatable<T>
    {
        public IkeV2VpnConnectionConfig(string hostName, string username, string password, T tag,
            IPAddress dnsHost = null, IPAddress alternativeDnsHost = null)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                throw new ArgumentException("hostName cannot be empty!", nameof(hostName));
            }

            HostName = hostName;
            Username = username ?? "";
            Password = password ?? "";
            Tag = tag;

            // IPAddress.Any stands in for an absent DNS server, so an omitted address and an
            // explicit IPAddress.Any make equal configs.
            DnsHost = dnsHost ?? IPAddress.Any;

            AlternativeDnsHost = alternativeDnsHost ?? IPAddress.Any;
        }

        public string Username { get; }
        public string Password { get; }
        public string HostName { get; }
        public T Tag { get; }
        public IPAddress DnsHost { get; }
        public IPAddress AlternativeDnsHost { get; }

        public bool Equals(IkeV2VpnConnectionConfig<T> other)
        {
            if (other == null)
            {
                return false;
            }

            // string.Equals here is ordinal and case-sensitive, so "Vpn.Host" and "vpn.host" give
            // unequal configs.
            var isEqual = other.HostName.Equals(HostName) && other.Username.Equals(Username) &&
                          other.Password.Equals(Password);

            if (Tag == null)
            {
                //If this is null; other should be null
                isEqual = isEqual && other.Tag == null;
            }
            else
            {
                //This is not null but other can be null.
                isEqual = isEqual && Tag.Equals(other.Tag);
            }

            isEqual = isEqual && other.DnsHost.Equals(DnsHost);
            isEqual = isEqual && other.AlternativeDnsHost.Equals(AlternativeDnsHost);


            return isEqual;
        }

        public override bool Equals(object obj) => Equals(obj as IkeV2VpnConnectionConfig<T>);

        /// <summary>
        /// The field hashes are combined with XOR, and a null Tag adds 0, the same null case Equals
        /// treats specially.
        /// </summary>
        public override int GetHashCode() =>
            HostName.GetHashCode() ^ Username.GetHashCode() ^ Password.GetHashCode() ^ (Tag?.GetHashCode() ?? 0)
            ^ DnsHost.GetHashCode() ^ AlternativeDnsHost.GetHashCode();
    }
}
