/*
 * Announces the user's current service list and derives from it whether a VPN service is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.User.Events
{
    public class UserServicesChangedEvent
    {
        public UserServicesChangedEvent(List<UserService> userServices)
        {
            UserServices = userServices ?? throw new ArgumentNullException(nameof(userServices));
        }

        public List<UserService> UserServices { get; }
        /// <summary>
        /// Recomputed on every read: true when any entry whose identifier is vpn, in any case,
        /// expires later than now in UTC; an entry with no expiry counts as inactive.
        /// </summary>
        public bool IsVpnServiceActive => UserServices
            .Where(s => "vpn".Equals(s.ServiceIdentifier, StringComparison.InvariantCultureIgnoreCase))
            .Any(s => s.ExpiresAt.HasValue && s.ExpiresAt.Value.ToUniversalTime() > DateTime.UtcNow);
    }
}
