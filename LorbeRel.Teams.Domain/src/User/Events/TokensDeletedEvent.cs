/*
 * Signals that stored auth tokens were removed; User turns it into a logout event.
 */
namespace LorbeRel.Teams.Domain.User.Events
{
    public class TokensDeletedEvent { }
}
