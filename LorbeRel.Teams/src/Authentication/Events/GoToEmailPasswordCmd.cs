using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Authentication.Events
{
    /// <summary>
    /// Command message that selects AuthenticationMethodType.EmailPassword as the sign-in method.
    /// </summary>
    public class GoToEmailPasswordCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToEmailPasswordCmd() : base(AuthenticationMethodType.EmailPassword)
        {
        }
    }
}
