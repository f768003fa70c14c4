/*
 * Event with no label for the authentication app download suggestion, under the 2FA category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowMfaTotpAppDownloadScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.OpenAuthenticationAppDownload;
        public override string Label => null;
    }
}
