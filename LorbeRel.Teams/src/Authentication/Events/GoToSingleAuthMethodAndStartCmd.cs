/*
 * Stores one AuthenticationMethodType that is read-only after construction. The constructor is
 * protected, so instances come only from subclasses such as those that pass Google or Okta.
 */
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Authentication.Events
{
    public class GoToSingleAuthMethodAndStartCmd
    {
        public AuthenticationMethodType AuthenticationMethodType { get; }

        protected GoToSingleAuthMethodAndStartCmd(AuthenticationMethodType authenticationMethodType)
        {
            AuthenticationMethodType = authenticationMethodType;
        }
    }
}
