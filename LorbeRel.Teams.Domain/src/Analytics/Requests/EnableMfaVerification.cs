/*
 * MFA-enable outcome event. The label puts the MfaType name in backticks, so Sms with false gives
 * "2FA code verification unsuccessful using method: `Sms`".
 */
using LorbeRel.Teams.Domain.Api.Models;

namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class EnableMfaVerification : AnalyticEventBase
    {
        public EnableMfaVerification(MfaType type, bool isSuccessful)
        {
            Label = isSuccessful
                ? $"2FA code verification successful using method: `{type}`"
                : $"2FA code verification unsuccessful using method: `{type}`";
        }

        public override string Category => Analytics.Category.Mfa;
        public override string Action => AppAction.EnableMfa;
        public override string Label { get; }
    }
}
