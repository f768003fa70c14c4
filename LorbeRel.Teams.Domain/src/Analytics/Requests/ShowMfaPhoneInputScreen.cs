/*
 * Event with no label for opening phone number input, under the 2FA category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowMfaPhoneInputScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.OpenPhoneNumberInput;
        public override string Label => null;
    }
}
