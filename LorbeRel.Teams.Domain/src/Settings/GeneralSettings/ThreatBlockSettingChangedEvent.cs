/*
 * Carries the effective threat block state and whether remote forcing is on.
 */
namespace LorbeRel.Teams.Domain.Settings.GeneralSettings
{
    public class ThreatBlockSettingChangedEvent : SettingChangedEvent<bool>
    {
        public ThreatBlockSettingChangedEvent(bool newValue, bool isForced) : base(newValue, isForced)
        {
        }
    }
}
