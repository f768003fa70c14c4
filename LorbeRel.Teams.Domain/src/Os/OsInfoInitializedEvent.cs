/*
 * Immutable event carrying the operating system's friendly name and NT version as plain strings.
 */
namespace LorbeRel.Teams.Domain.Os
{
    public class OsInfoInitializedEvent
    {
        public string FriendlyName { get; }
        public string NtVersion { get; }

        public OsInfoInitializedEvent(string friendlyName, string ntVersion)
        {
            FriendlyName = friendlyName;
            NtVersion = ntVersion;
        }
    }
}
