/*
 * Event with no label for opening authentication app verification, under the 2FA category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowMfaTotpVerificationScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.OpenAuthenticationAppVerification;
        public override string Label => null;
    }
}
