/*
 * Serializable OpenVPN connection settings, holding the same fields as the IKEv2 config plus a
 * transport protocol choice.
 */
using System.Net;
using System.Runtime.Serialization;

namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    [DataContract]
    public class OpenVpnConnectionConfig
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string HostName { get; set; }

        /// <summary>
        /// Udp or Tcp; an instance whose Protocol is never set holds 0, which is Udp.
        /// </summary>
        [DataMember]
        public TransportProtocol Protocol { get; set; }

        [DataMember]
        public VpnStateGatewayInfo VpnStateGatewayInfo { get; set; }
        
        [DataMember]
        public IPAddress DnsHost { get; set; }

        [DataMember]
        public IPAddress AlternativeDnsHost { get; set; }
    }
}
