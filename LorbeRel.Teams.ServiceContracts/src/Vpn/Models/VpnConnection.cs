/*
 * Serializable snapshot of a VPN connection: a coarse state, a free-form internal state name and
 * the gateway.
 */
using System.Runtime.Serialization;

namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    [DataContract]
    public class VpnConnection
    {
        /// <summary>
        /// A new instance starts as Disconnected, the first value (0), until ConnectionState is
        /// set.
        /// </summary>
        public enum State
        {
            Disconnected,

            Connecting,

            Connected,
        }

        [DataMember]
        public State ConnectionState { get; set; }

        [DataMember]
        public string InternalStateName { get; set; }

        [DataMember]
        public VpnStateGatewayInfo VpnStateGatewayInfo { get; set; }
    }
}
