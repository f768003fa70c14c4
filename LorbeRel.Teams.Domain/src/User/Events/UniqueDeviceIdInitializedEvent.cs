/*
 * Carries a device identifier once it has been set up, fixed at construction.
 */
namespace LorbeRel.Teams.Domain.User.Events
{
    public class UniqueDeviceIdInitializedEvent
    {
        public string UniqueDeviceId { get; }

        public UniqueDeviceIdInitializedEvent(string uniqueDeviceId)
        {
            UniqueDeviceId = uniqueDeviceId;
        }
    }
}
