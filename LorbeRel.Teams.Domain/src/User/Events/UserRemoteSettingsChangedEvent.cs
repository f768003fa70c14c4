/*
 * Announces freshly loaded remote settings; constructing it with null throws
 * ArgumentNullException, and the get-only property keeps the value it was given.
 */
using System;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.User.Events
{
    public class UserRemoteSettingsChangedEvent
    {
        public UserRemoteSettingsChangedEvent(UserRemoteSettings userRemoteSettings)
        {
            UserRemoteSettings = userRemoteSettings ?? throw new ArgumentNullException(nameof(userRemoteSettings));
        }

        public UserRemoteSettings UserRemoteSettings { get; }
    }
}
