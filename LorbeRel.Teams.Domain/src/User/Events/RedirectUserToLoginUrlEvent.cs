/*
 * Tells the UI to open a third-party login page at an absolute URI.
 */
using System;

namespace LorbeRel.Teams.Domain.User.Events
{
    public class RedirectUserToLoginUrlEvent
    {
        public RedirectUserToLoginUrlEvent(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; set; }
    }
}
