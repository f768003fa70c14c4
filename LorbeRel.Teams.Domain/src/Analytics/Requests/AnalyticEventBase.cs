/*
 * Defines analytics events as small immutable objects that each report a category, an action and a
 * label. The abstract base fixes this shape and the string form. Each concrete event takes its
 * category and action from members of Analytics.Category and AppAction, and builds its label once
 * in the constructor from its arguments. Events with no extra detail return a null label, which
 * ToString then leaves out.
 */
namespace LorbeRel.Teams.Domain.Analytics.Requests
{
    /// <summary>
    /// Subclasses must supply all three parts. The base only decides how they are joined into one
    /// line.
    /// </summary>
    public abstract class AnalyticEventBase
    {
        public abstract string Category { get; }

        public abstract string Action { get; }

        public abstract string Label { get; }

        /// <summary>
        /// Label is left out when it is null or empty, e.g. "Login: 2FA auth required".
        /// </summary>
        public override string ToString() =>
            string.IsNullOrEmpty(Label) ? $"{Category}: {Action}" : $"{Category}: {Action} ({Label})";
    }

    public class AutoConnectSettingWhenUntrustedWiFiChanged : AnalyticEventBase
    {
        /// <summary>
        /// The flag is read once here, so each instance keeps reporting the state it was created
        /// with: true gives the Enabled text and false the Disabled text.
        /// </summary>
        public AutoConnectSettingWhenUntrustedWiFiChanged(bool enabled)
        {
            if (enabled)
            {
                Label = "Enabled when using untrusted WiFi";
            }
            else
            {
                Label = "Disabled when using untrusted WiFi";
            }
        }

        public override string Category => Analytics.Category.AutoConnect;

        public override string Action => AppAction.WhenUntrustedWiFi;

        /// <summary>
        /// Get-only, so only the constructor can set it.
        /// </summary>
        public override string Label { get; }
    }

    public class AutoConnectGatewayChanged : AnalyticEventBase
    {
        /// <summary>
        /// The gateway argument is dereferenced without a check, so passing null throws a
        /// NullReferenceException.
        /// </summary>
        public AutoConnectGatewayChanged(Api.Models.Gateway gateway)
        {
            if (gateway.Type == Api.Models.GatewayType.Shared)
            {
                // Only a shared gateway's name goes into the label. Organization gateways get a
                // fixed text.
                Label = $"Selected shared Gateway `{gateway.Name}` for auto-connect";
            }
            else
            {
                Label = "Selected organization Gateway for auto-connect";
            }
        }

        public override string Category => Analytics.Category.AutoConnect;

        public override string Action => AppAction.SelectGateway;

        public override string Label { get; }
    }

    public class DisableMfa : AnalyticEventBase
    {
        public DisableMfa(Api.Models.MfaType type)
        {
            // Interpolating the enum writes its member name. For example, a member named X gives
            // "Disable 2FA method: `X`", while a value with no named member shows as its number.
            Label = $"Disable 2FA method: `{type}`";
        }

        public override string Category => Analytics.Category.Mfa;

        public override string Action => AppAction.DisableMfa;

        public override string Label { get; }
    }

    public class ShowLoginMfaCodeScreen : AnalyticEventBase
    {
        public ShowLoginMfaCodeScreen(Api.Models.MfaType type)
        {
            Label = $"Open login with 2FA code prompt using method: `{type}`";
        }

        public override string Category => Analytics.Category.Mfa;

        public override string Action => AppAction.OpenLoginMfaCodePrompt;

        public override string Label { get; }
    }

    public class LoginMfaVerify : AnalyticEventBase
    {
        public LoginMfaVerify(Api.Models.MfaType type, bool isSuccessful)
        {
            // Both outcomes embed the method type. Only the word successful or unsuccessful
            // differs.
            Label = isSuccessful ? $"2FA code verification successful using method: `{type}`" : $"2FA code verification unsuccessful using method: `{type}`";
        }

        public override string Category => Analytics.Category.Mfa;

        public override string Action => AppAction.LoginMfa;

        public override string Label { get; }
    }

    public class EnableAlternativeMfaPrompt : AnalyticEventBase
    {
        public EnableAlternativeMfaPrompt(Api.Models.MfaType type, bool isSetupSelected)
        {
            // isSetupSelected chooses between the setup text and the skip text, and the method
            // type appears in both.
            Label = isSetupSelected ? $"Setup alternative 2FA method: `{type}`" : $"Skip alternative 2FA method setup with method: `{type}`";
        }

        public override string Category => Analytics.Category.Mfa;

        /// <summary>
        /// The trailing space is part of the value sent.
        /// </summary>
        public override string Action => AppAction.EnableAlternativeMfaPrompt;

        public override string Label { get; }
    }

    public class LoginWithAzureAttempt : AnalyticEventBase
    {
        /// <summary>
        /// The two labels match those of LoginWithOktaAttempt, so only Action tells Azure and Okta
        /// attempts apart in the output.
        /// </summary>
        public LoginWithAzureAttempt(bool successful)
        {
            if (successful)
            {
                Label = "Login successful";
            }
            else
            {
                Label = "Login unsuccessful";
            }
        }

        public override string Category => Analytics.Category.Login;

        public override string Action => AppAction.WithAzure;

        public override string Label { get; }
    }

    /// <summary>
    /// Built the same way as LoginWithAzureAttempt. A change to the label wording here should be
    /// mirrored there to keep the two comparable.
    /// </summary>
    public class LoginWithOktaAttempt : AnalyticEventBase
    {
        public LoginWithOktaAttempt(bool successful)
        {
            if (successful)
            {
                Label = "Login successful";
            }
            else
            {
                Label = "Login unsuccessful";
            }
        }

        public override string Category => Analytics.Category.Login;

        public override string Action => AppAction.WithOkta;

        public override string Label { get; }
    }

    /// <summary>
    /// This event has no label, so ToString prints only category and action.
    /// </summary>
    public class MfaSetupRequired : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Login;

        public override string Action => AppAction.MfaSetupRequired;

        public override string Label => null;
    }

    public class MfaAuthRequired : AnalyticEventBase
    {
        public override string Category => Analytics.Category.Login;

        public override string Action => AppAction.MfaAuthRequired;

        /// <summary>
        /// A null label and an empty one give the same ToString result, since both leave out the
        /// parenthesised part.
        /// </summary>
        public override string Label => null;
    }
}
