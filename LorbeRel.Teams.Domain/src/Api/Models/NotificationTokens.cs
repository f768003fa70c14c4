/*
 * Carries the endpoint and credentials that ApiNotifications passes to the notifications service
 * when it starts listening.
 */
using System;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class NotificationTokens
    {
        public Uri Endpoint { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
