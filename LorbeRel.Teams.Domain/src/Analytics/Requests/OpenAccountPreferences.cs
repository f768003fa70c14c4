/*
 * Event with no label, fixed to the Preferences category and the OpenAccount action; it takes no
 * input.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class OpenAccountPreferences : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Preferences;
        public override string Action => AppAction.OpenAccount;
        public override string Label => null;
    }
}
