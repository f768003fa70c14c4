/*
 * Empty class with no members; an instance carries no data.
 */
namespace LorbeRel.Teams.Shell
{
    public class ShowAppCmd
    {
    }    
}
