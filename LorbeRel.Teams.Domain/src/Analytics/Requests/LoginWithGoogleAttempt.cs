/*
 * Google login result event. Its labels are identical to those of the password login, so only the
 * WithGoogle action tells the two apart.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class LoginWithGoogleAttempt : AnalyticEventBase
    {
        public LoginWithGoogleAttempt(bool successful)
        {
            if (successful)
            {
                Label = "Login successful";
                return;
            }

            Label = "Login unsuccessful";
        }

        public override string Category => Analytics.Category.Login;
        public override string Action => AppAction.WithGoogle;
        public override string Label { get; }
    }
}
