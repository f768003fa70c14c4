/*
 * Announces a completed login for an organization and rejects a null organization id at
 * construction.
 */
using System;

namespace LorbeRel.Teams.Domain.User.Events
{
    public class UserLoggedInEvent
    {
        public UserLoggedInEvent(string organizationId)
        {
            OrganizationId = organizationId ?? throw new ArgumentNullException(nameof(organizationId));
        }

        public string OrganizationId { get; set; }
    }
}
