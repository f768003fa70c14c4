/*
 * OpenVPN error payload with a VpnError category, a message and the gateway; unlike IkeV2Error it
 * has no numeric code.
 */
using System.Runtime.Serialization;

namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    [DataContract]
    public class OpenVpnError
    {
        [DataMember]
        public VpnError VpnError { get; set; }

        [DataMember]
        public string ErrorMsg { get; set; }

        [DataMember]
        public VpnStateGatewayInfo VpnStateGatewayInfo { get; set; }
    }
}
