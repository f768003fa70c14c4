/*
 * Authenticator-app screen of the two-factor sign-in: all behaviour comes from
 * BaseLoginMfaViewModel, and this class only sends codes as Totp and checks them with the base
 * class's six-digit validation.
 */
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using IUser = LorbeRel.Teams.Domain.User.IUser;

namespace LorbeRel.Teams.Mfa.Login
{
    /// <summary>
    /// Sign-in with the code of the authenticator app.
    /// </summary>
    public class LoginMfaAppViewModel : BaseLoginMfaViewModel
    {
        public LoginMfaAppViewModel(IEvents events, IUser user, ILog log)
            : base(events, user, log, CreateSixDigitsValidation())
        {
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.LoginApp;

        protected override MfaType MfaType => MfaType.Totp;
    }
}
