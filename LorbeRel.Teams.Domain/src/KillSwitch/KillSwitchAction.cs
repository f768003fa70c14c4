/*
 * Enable is 0, the enum default, and Disable is 1.
 */
namespace LorbeRel.Teams.Domain.KillSwitch
{
    public enum KillSwitchAction
    {
        Enable,
        Disable
    }
}
