/*
 * Connection lifecycle states; Disconnected is value zero, so default(VpnState) is Disconnected.
 */
namespace LorbeRel.Teams.Domain.Vpn.Models
{
    public enum VpnState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
