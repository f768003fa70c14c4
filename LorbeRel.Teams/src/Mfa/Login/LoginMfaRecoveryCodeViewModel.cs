using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using IUser = LorbeRel.Teams.Domain.User.IUser;

namespace LorbeRel.Teams.Mfa.Login
{
    /// <summary>
    /// Sign-in with one of the recovery codes given when two-factor authentication was set up.
    /// </summary>
    public class LoginMfaRecoveryCodeViewModel : BaseLoginMfaViewModel
    {
        public LoginMfaRecoveryCodeViewModel(IEvents events, IUser user, ILog log)
            : base(events, user, log)
        {
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.LoginRecoveryCode;

        protected override MfaType MfaType => MfaType.Recovery;
    }
}
