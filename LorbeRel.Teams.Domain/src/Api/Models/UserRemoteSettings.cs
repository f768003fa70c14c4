/*
 * Holds boolean flags for auto updates and for forcing auto updates, MFA and threat blocking.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public class UserRemoteSettings
    {
        public bool AutoUpdatesEnabled { get; set; }

        public bool ForceAutoUpdates { get; set; }

        public bool ForceMfa { get; set; }

        public bool ForceThreatBlock { get; set; }
    }
}
