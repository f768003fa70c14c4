/*
 * Fixed category texts for analytics events. Request classes write Analytics.Category.X because
 * their own Category property hides this class name inside the class body.
 */
namespace LorbeRel.Teams.Domain.Analytics
{
    public static class Category
    {
        public const string App = "App";
        public const string Onboarding = "Onboarding";
        public const string Login = "Login";
        public const string Main = "Main";
        public const string VPN = "VPN";
        public const string Preferences = "Preferences";
        public const string General = "General";
        /// <summary>
        /// The text here is "Auto-connect", which is separate from AppAction.AutoConnect despite
        /// the shared member name.
        /// </summary>
        public const string AutoConnect = "Auto-connect";
        public const string Account = "Account";
        public const string VPNProtocol = "VPN Protocol";
        public const string Mfa = "2FA";
    }
}
