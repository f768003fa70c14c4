/*
 * IKEv2 error payload with an optional numeric code, a VpnError category, a message and the
 * gateway involved.
 */
using System.Runtime.Serialization;

namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    [DataContract]
    public class IkeV2Error
    {
        /// <summary>
        /// Nullable, so an error may carry no code.
        /// </summary>
        [DataMember]
        public int? ErrorCode { get; set; }

        [DataMember]
        public VpnError VpnError { get; set; }

        [DataMember]
        public string ErrorMsg { get; set; }

        [DataMember]
        public VpnStateGatewayInfo VpnStateGatewayInfo { get; set; }
    }
}
