/*
 * Holds optional primary and secondary DNS addresses with value equality: two instances are equal
 * when both options match.
 */
using System.Net;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class DnsServers
    {
        /// <summary>
        /// Builds a new instance on every access, with neither property set.
        /// </summary>
        public static DnsServers Empty => new DnsServers();

        public Option<IPAddress> PrimaryDns { get; set; }

        public Option<IPAddress> SecondaryDns { get; set; }

        public override bool Equals(object obj)
        {
            return obj is DnsServers dnsServers &&
                   dnsServers.PrimaryDns.Equals(PrimaryDns) &&
                   dnsServers.SecondaryDns.Equals(SecondaryDns);
        }

        /// <summary>
        /// The two hashes are XORed, so swapping primary and secondary gives the same hash code,
        /// while Equals still tells the two apart.
        /// </summary>
        public override int GetHashCode() => PrimaryDns.GetHashCode() ^ SecondaryDns.GetHashCode();
    }
}
