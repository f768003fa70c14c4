/*
 * Carries an organization ID and the authentication methods returned for it to the login window,
 * which configures its screens and picks the next one from them.
 */
using System.Collections.Generic;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Authentication.Organization
{
    public class AuthenticationMethodsLoadedEvent
    {
        public string OrganizationId { get; }
        public IEnumerable<AuthenticationMethodType> AuthenticationMethods { get; }

        public AuthenticationMethodsLoadedEvent(
            string organizationId, 
            IEnumerable<AuthenticationMethodType> authenticationMethods)
        {
            OrganizationId = organizationId;
            AuthenticationMethods = authenticationMethods;
        }
    }
}
