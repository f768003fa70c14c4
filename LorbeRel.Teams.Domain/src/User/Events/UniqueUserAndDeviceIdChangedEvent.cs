/*
 * Carries the new combined user-and-device identifier string as a read-only payload set at
 * construction.
 */
namespace LorbeRel.Teams.Domain.User.Events
{
    public class UniqueUserAndDeviceIdChangedEvent
    {
        public string UserAndUniqueDeviceId { get; }

        public UniqueUserAndDeviceIdChangedEvent(string uniqueUserAndDeviceId)
        {
            UserAndUniqueDeviceId = uniqueUserAndDeviceId;
        }
    }
}
