/*
 * Event with no label, fixed to the Preferences category and the OpenAutoConnect action; it takes
 * no input.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class OpenAutoConnectPreferences : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Preferences;
        public override string Action => AppAction.OpenAutoConnect;
        public override string Label => null;
    }
}
