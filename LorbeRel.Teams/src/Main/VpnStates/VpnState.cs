/*
 * The base for VPN UI states: an optional gateway ID and an active flag.
 */
namespace LorbeRel.Teams.Main.VpnStates
{
    public abstract class VpnState
    {
        protected VpnState(int? gatewayId)
        {
            GatewayId = gatewayId;
        }

        public int? GatewayId { get; }
        
        public abstract bool IsActive { get; }
    }
}
