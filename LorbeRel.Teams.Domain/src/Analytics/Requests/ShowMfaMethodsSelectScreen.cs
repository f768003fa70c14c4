/*
 * Event with no label for opening the MFA methods list, under the 2FA category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowMfaMethodsSelectScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.OpenMfaMethods;
        public override string Label => null;
    }
}
