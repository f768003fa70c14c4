/*
 * Event with no label for the screen shown without gateways, under the Main category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowNoGatewaysScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Main;
        public override string Action => AppAction.ShowNoGateways;
        public override string Label => null;
    }
}
