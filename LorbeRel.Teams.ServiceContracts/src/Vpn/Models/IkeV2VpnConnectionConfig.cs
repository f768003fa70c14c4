/*
 * Serializable IKEv2 connection settings: host, credentials, gateway details and primary and
 * alternative DNS addresses.
 */
using System.Net;
using System.Runtime.Serialization;

namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    [DataContract]
    public class IkeV2VpnConnectionConfig
    {
        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public VpnStateGatewayInfo VpnStateGatewayInfo { get; set; }

        /// <summary>
        /// Both DNS servers are IPAddress references and may be null.
        /// </summary>
        [DataMember]
        public IPAddress DnsHost { get; set; }

        [DataMember]
        public IPAddress AlternativeDnsHost { get; set; }
    }
}
