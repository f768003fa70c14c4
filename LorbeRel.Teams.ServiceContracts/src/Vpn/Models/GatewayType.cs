/*
 * Gateway kind, either shared or private.
 */
namespace LorbeRel.Teams.ServiceContracts.Vpn.Models
{
    public enum GatewayType 
    {
        Shared,
        Private
    }
}
