/*
 * Compile-time string segments for the service base address and the IKEv2 VPN, OpenVPN and
 * kill-switch endpoints.
 */
namespace LorbeRel.Teams.ServiceContracts
{
    public class EndpointsSegmentsConstants
    {
        public const string BaseAddressSegment = "LorbeRelTeams";
        public const string IkeV2VpnServiceEndpoint = "IkeV2VpnService";
        public const string OpenVpnServiceEndpoint = "OpenVpnService";
        public const string KillSwitchServiceEndpoint = "KillSwitchService";
    }
}
