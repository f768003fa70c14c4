/*
 * Identifies a VPN gateway and a connect attempt, with value equality over all six properties and
 * a readable ToString.
 */
using System;
using System.Runtime.Serialization;

namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    [DataContract]
    public class VpnStateGatewayInfo : IEquatable<VpnStateGatewayInfo>
    {
        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int GatewayId { get; set; }

        [DataMember]
        public int ConnectAttemptId { get; set; }

        [DataMember]
        public GatewayType Type { get; set; }

        [DataMember]
        public VpnTechnology VpnProtocol { get; set; }
        
        /// <summary>
        /// Doubled braces print literal braces, e.g. { HostName: h, DisplayName: d, GatewayId: 1,
        /// Type: Shared, VpnProtocol: IkeV2, ConnectAttemptId: 2 }.
        /// </summary>
        public override string ToString() => $"{{ {nameof(HostName)}: {HostName}, {nameof(DisplayName)}: {DisplayName}, {nameof(GatewayId)}: {GatewayId}, {nameof(Type)}: {Type}, {nameof(VpnProtocol)}: {VpnProtocol}, {nameof(ConnectAttemptId)}: {ConnectAttemptId} }}";

        /// <summary>
        /// Null or any object of another type yields false.
        /// </summary>
        public override bool Equals(object obj) => obj is VpnStateGatewayInfo other && Equals(other);

        /// <summary>
        /// Strings compare with ==, which is ordinal and case-sensitive and treats two nulls as
        /// equal.
        /// </summary>
        public bool Equals(VpnStateGatewayInfo other)
            => other != null
               && other.HostName == HostName
               && other.DisplayName == DisplayName
               && other.GatewayId == GatewayId
               && other.Type == Type
               && other.VpnProtocol == VpnProtocol
               && other.ConnectAttemptId == ConnectAttemptId;

        /// <summary>
        /// Uses only HostName's hash when it is non-null, otherwise DisplayName's, otherwise the
        /// XOR of the remaining four fields; equal objects match on every field, so they always get
        /// equal hashes.
        /// </summary>
        public override int GetHashCode() => HostName?.GetHashCode()
                                             ?? (DisplayName?.GetHashCode()
                                                 ?? GatewayId.GetHashCode() ^ Type.GetHashCode() ^ VpnProtocol.GetHashCode() ^
                                                 ConnectAttemptId);
    }
}
