/*
 * Signals that the per-user store is bound; the flag is true after an API load and false after a
 * load from storage.
 */
namespace LorbeRel.Teams.Domain.User.Events
{
    public class UserRepositoryReadyEvent
    {
        public UserRepositoryReadyEvent(bool isLoginOnline)
        {
            IsLoginOnline = isLoginOnline;
        }

        public bool IsLoginOnline { get; }
    }
}
