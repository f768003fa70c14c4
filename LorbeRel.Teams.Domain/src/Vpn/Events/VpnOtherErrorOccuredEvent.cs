/*
 * Error event adding a numeric code and a message to the inherited gateway info; the code may be
 * null, but a null message throws ArgumentNullException.
 */
using System;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Vpn.Models;

namespace LorbeRel.Teams.Domain.Vpn.Events {
    public class VpnOtherErrorOccuredEvent : VpnErrorOccuredEvent {
        public VpnOtherErrorOccuredEvent(Option<VpnStateGatewayInfo> vpnStateGatewayInfo, int? errorCode, string errorMsg) : base(vpnStateGatewayInfo) {
            ErrorCode = errorCode;
            ErrorMsg = errorMsg ?? throw new ArgumentNullException(nameof(errorMsg));
        }

        public int? ErrorCode { get; }
        public string ErrorMsg { get; }
    }
}
