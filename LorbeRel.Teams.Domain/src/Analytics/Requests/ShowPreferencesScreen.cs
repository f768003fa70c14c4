/*
 * Event with no label for showing preferences, under the Preferences category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowPreferencesScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Preferences;
        public override string Action => AppAction.ShowPreferences;
        public override string Label => null;
    }
}
