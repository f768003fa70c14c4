/*
 * Fixed names for the IKEv2 connection and the TAP adapter description.
 */
namespace LorbeRel.Teams.ServiceContracts.Vpn
{
    public class Constants
    {
        public const string IkeV2ConnectionName = "LorbeRel Teams IKEv2 Connection";

        public const string TapAdapterDescription = "TAP-LorbeRel Teams Windows Adapter V9";
    }
}
