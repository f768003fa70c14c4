/*
 * Command whose constructor passes AuthenticationMethodType.Okta to the base class, which stores
 * it.
 */
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Authentication.Events
{
    public class GoToOktaCmd : GoToSingleAuthMethodAndStartCmd
    {
        public GoToOktaCmd() : base(AuthenticationMethodType.Okta)
        {
        }
    }
}
