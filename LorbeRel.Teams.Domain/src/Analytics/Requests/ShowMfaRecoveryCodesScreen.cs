/*
 * Event with no label for showing recovery codes, under the 2FA category.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class ShowMfaRecoveryCodesScreen : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.ShowRecoveryCodes;
        public override string Label => null;
    }
}
