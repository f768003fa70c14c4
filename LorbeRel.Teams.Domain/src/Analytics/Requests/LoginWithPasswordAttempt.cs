/*
 * Password login result event. The flag picks "Login successful" or "Login unsuccessful" under the
 * WithPassword action.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class LoginWithPasswordAttempt : AnalyticEventBase
    {
        public LoginWithPasswordAttempt(bool successful)
        {
            if (successful)
            {
                Label = "Login successful";
                return;
            }

            Label = "Login unsuccessful";
        }

        public override string Category => Analytics.Category.Login;
        public override string Action => AppAction.WithPassword;
        public override string Label { get; }
    }
}
