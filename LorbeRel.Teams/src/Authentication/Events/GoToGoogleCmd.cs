/*
 * Command whose constructor fixes AuthenticationMethodType.Google as the method carried by its
 * base class.
 */
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Authentication.Events
{
    public class GoToGoogleCmd :GoToSingleAuthMethodAndStartCmd
    {
        public GoToGoogleCmd() : base(AuthenticationMethodType.Google)
        {
        }
    }
}
