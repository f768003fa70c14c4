/*
 * Event with no label for the gateway loading screen, under the Main category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowGatewaysLoadingScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Main;
        public override string Action => AppAction.ShowLoading;
        public override string Label => null;
    }
}
