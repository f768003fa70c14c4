/*
 * Event with no label for the gateway main screen, under the Main category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowGatewaysMainScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Main;
        public override string Action => AppAction.ShowMain;
        public override string Label => null;
    }
}
