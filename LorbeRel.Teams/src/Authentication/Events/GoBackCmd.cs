/*
 * Empty class that holds no data, so only its type carries meaning.
 */
namespace LorbeRel.Teams.Authentication.Events
{
    public class GoBackCmd
    {
    }
}
