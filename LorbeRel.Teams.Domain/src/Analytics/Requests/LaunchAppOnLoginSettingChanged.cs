/*
 * General-category event for the launch-on-login setting. The boolean picks the enabled or
 * disabled label under the LaunchApp action.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class LaunchAppOnLoginSettingChanged : AnalyticEventBase
    {
        public LaunchAppOnLoginSettingChanged(bool enabled)
        {
            if (enabled)
            {
                Label = "Enabled launch app on login";
                return;
            }

            Label = "Disabled launch app on login";
        }

        public override string Category => Analytics.Category.General;
        public override string Action => AppAction.LaunchApp;
        public override string Label { get; }
    }
}
