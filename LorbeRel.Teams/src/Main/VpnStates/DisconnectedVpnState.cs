/*
 * The state with no connection: it has no gateway ID and is inactive.
 */
namespace LorbeRel.Teams.Main.VpnStates
{
    public class DisconnectedVpnState : VpnState
    {
        public DisconnectedVpnState() : base(gatewayId: null) { }
        
        public override bool IsActive => false;
    }
}
