/*
 * Account-category LogOut event whose fixed label marks the logout as started by the app.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    public class LogoutByApp : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Account;
        public override string Action => AppAction.LogOut;
        public override string Label => "Logout initiated by app";
    }
}
