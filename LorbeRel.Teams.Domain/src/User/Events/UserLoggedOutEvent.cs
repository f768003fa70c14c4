/*
 * Signals logout; the loaders that listen for it clear their stored user data.
 */
namespace LorbeRel.Teams.Domain.User.Events
{
    public class UserLoggedOutEvent { }
}
