/*
 * Holds one flag, IsMfaTimeout, set by the constructor and read-only after that.
 */
namespace LorbeRel.Teams.Authentication.Events
{
    public class GoToSelectedLoginFromMfaCmd
    {
        public GoToSelectedLoginFromMfaCmd(bool isMfaTimeout)
        {
            IsMfaTimeout = isMfaTimeout;
        }

        public bool IsMfaTimeout { get; }
    }
}
