/*
 * Event with no label for opening phone number verification, under the 2FA category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowMfaSmsVerifyScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.OpenPhoneNumberVerification;
        public override string Label => null;
    }
}
