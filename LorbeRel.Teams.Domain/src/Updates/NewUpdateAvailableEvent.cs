/*
 * Carries details of an available update and whether it must be installed, as a payload fixed at
 * construction.
 */
namespace LorbeRel.Teams.Domain.Updates
{
    public class NewUpdateAvailableEvent
    {
        public NewUpdateAvailableEvent(UpdateInfo updateInfo, bool isForceUpdate)
        {
            UpdateInfo = updateInfo;
            IsForceUpdate = isForceUpdate;
        }

        public UpdateInfo UpdateInfo { get; }
        public bool IsForceUpdate { get; }
    }
}
