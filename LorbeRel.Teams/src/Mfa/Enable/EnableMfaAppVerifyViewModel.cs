/*
 * Verify step of the authenticator setup. It keeps the secret from GotTotpSecretEvent and sends it
 * together with the typed code to the user API. The API returns the recovery codes, which the base
 * class passes on.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Mfa.Enable.Events;

namespace LorbeRel.Teams.Mfa.Enable
{
    /// <summary>
    /// Checks a code from the authenticator app against the secret being set up.
    /// </summary>
    public class EnableMfaAppVerifyViewModel : BaseEnableMfaVerifyViewModel, IListen<GotTotpSecretEvent>
    {
        private readonly IB2BUserApi _userApi;
        private string _totpSecret;

        public EnableMfaAppVerifyViewModel(IEvents events, IB2BUserApi userApi, ILog log) : base(events, log)
        {
            _userApi = userApi;
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupAppVerify;

        protected override MfaType MfaType => MfaType.Totp;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaTotpVerificationScreen();

        public Task Handle(GotTotpSecretEvent e)
        {
            // Each new secret replaces the previous one, so if the intro step runs again, codes
            // are checked against the newest secret.
            return SyncTask.Run(() => _totpSecret = e.TotpSecret);
        }

        protected override Task<List<string>> VerifyCode(string verificationCode) => _userApi.VerifyTotp(_totpSecret, verificationCode);
    }
}
