/*
 * Reports the auto-connect-on-launch toggle under the Auto-connect category with the WhenLaunchApp
 * action. The constructor flag picks one of two fixed labels.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class AutoConnectSettingWhenLaunchAppChanged : AnalyticEventBase
    {
        public AutoConnectSettingWhenLaunchAppChanged(bool enabled)
        {
            // The return ends the constructor, so true never reaches the disabled text below.
            if (enabled)
            {
                Label = "Enabled when app launches";
                return;
            }

            Label = "Disabled when app launches";
        }

        public override string Category => Analytics.Category.AutoConnect;
        public override string Action => AppAction.WhenLaunchApp;
        public override string Label { get; }
    }
}
