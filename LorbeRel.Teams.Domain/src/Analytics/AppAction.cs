/*
 * Holds the fixed action texts that analytics events report. Each request class in
 * Analytics.Requests returns one of these from its Action override, alongside a Category value and
 * an optional label. Together the three strings are what IAnalyticsClient.TriggerEvent takes.
 */
namespace LorbeRel.Teams.Domain.Analytics
{
    /// <summary>
    /// These are compile-time constants, so every assembly that references them embeds the text. A
    /// changed string only reaches those assemblies after they are rebuilt.
    /// </summary>
    public static class AppAction
    {
        public const string AppStart = "App start";
        public const string ShowOnboarding = "Show Onboarding";
        public const string EnterOrganizationID = "Enter organization ID";
        public const string WithPassword = "Login with password";
        public const string WithGoogle = "Login with Google";
        public const string WithAzure = "Login with Azure AD";
        public const string ShowMain = "Show main screen";
        public const string ShowNoGateways = "Show no gateways screen";
        public const string ShowLoading = "Show loading screen";
        /// <summary>
        /// Auto-connect and manual connect are separate actions. VpnAutoConnect and VpnConnect can
        /// therefore build near-identical labels and still be told apart.
        /// </summary>
        public const string AutoConnect = "Auto-connect to Gateway";
        public const string Connect = "Connect to Gateway";
        public const string Connecting = "Connecting to Gateway";
        public const string Connected = "Connected to Gateway";
        public const string Disconnect = "Disconnect from Gateway";
        /// <summary>
        /// Reported by VpnUnknownDisconnect, which is kept apart from the plain Disconnect action.
        /// </summary>
        public const string UnknownDisconnect = "Unknown disconnect from Gateway";
        public const string ShowPreferences = "Show Preferences";
        public const string OpenGeneral = "Open General preferences";
        public const string OpenAutoConnect = "Open Auto-connect preferences";
        public const string OpenAccount = "Open Account preferences";
        public const string OpenVpnProtocol = "Open VPN Protocol preferences";
        public const string LaunchApp = "Launch app on login";
        public const string WhenLaunchApp = "When app launches";
        public const string WhenUntrustedWiFi = "When using untrusted WiFi";
        public const string SelectGateway = "Select the Gateway";
        /// <summary>
        /// LogoutByApp and LogoutByUser both use this one action, so only their labels say who
        /// started the logout.
        /// </summary>
        public const string LogOut = "Log out";
        public const string SelectProtocol = "Select VPN Protocol";
        public const string WithOkta = "Login with Okta";
        /// <summary>
        /// MFA actions are worded as "2FA", matching the text of Category.Mfa.
        /// </summary>
        public const string MfaAuthRequired = "2FA auth required";
        public const string MfaSetupRequired = "2FA setup required";
        public const string OpenMfaMethods = "Open 2FA methods list";
        public const string OpenAuthenticationAppDownload = "Open authentication app download suggestion";
        public const string ShowQrCode = "Show QR Code";
        public const string OpenAuthenticationAppVerification = "Open authentication app verification";
        public const string ShowRecoveryCodes = "Show recovery codes";
        public const string OpenPhoneNumberInput = "Open phone number input";
        public const string OpenPhoneNumberVerification = "Open phone number verification";
        public const string OpenLoginMfaCodePrompt = "Open login with 2FA code prompt";
        public const string EnableMfa = "Enable 2FA";
        public const string EnableAlternativeMfaPrompt = "Enable alternative 2FA method prompt ";
        /// <summary>
        /// LoginMfa shares its member name with IB2BAuthenticationApi.LoginMfa, but here it is only
        /// report text.
        /// </summary>
        public const string LoginMfa = "Login with 2FA";
        public const string DisableMfa = "Disable 2FA";
    }
}
