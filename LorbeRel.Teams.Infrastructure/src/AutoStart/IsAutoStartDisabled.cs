/*
 * Declares an empty public class that holds no state or behavior.
 */
namespace LorbeRel.Teams.Infrastructure.AutoStart
{
    public class IsAutoStartDisabled
    {
    }
}
