/*
 * Event with no label, fixed to the Preferences category and the OpenVpnProtocol action; it takes
 * no input.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class OpenVpnProtocolPreferences : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Preferences;
        public override string Action => AppAction.OpenVpnProtocol;
        public override string Label => null;
    }
}
