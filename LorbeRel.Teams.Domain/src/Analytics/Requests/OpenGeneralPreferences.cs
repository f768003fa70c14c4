/*
 * Event with no label, fixed to the Preferences category and the OpenGeneral action; it takes no
 * input.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class OpenGeneralPreferences : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Preferences;
        public override string Action => AppAction.OpenGeneral;
        public override string Label => null;
    }
}
