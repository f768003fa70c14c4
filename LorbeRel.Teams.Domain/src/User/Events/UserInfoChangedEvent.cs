/*
 * Announces the current user's profile after a load; a null profile is refused with
 * ArgumentNullException.
 */
using System;
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.User.Events
{
    public class UserInfoChangedEvent
    {
        public UserInfoChangedEvent(UserInfo userInfo)
        {
            UserInfo = userInfo ?? throw new ArgumentNullException(nameof(userInfo));
        }

        public UserInfo UserInfo { get; }
    }
}
