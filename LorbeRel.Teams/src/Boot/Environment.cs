/*
 * Four named environments; Default is first, so it is the enum's zero value.
 */
namespace LorbeRel.Teams.Boot
{
    public enum Environment
    {
        Default,
        Testing,
        Staging,
        Updates,
    }
}
