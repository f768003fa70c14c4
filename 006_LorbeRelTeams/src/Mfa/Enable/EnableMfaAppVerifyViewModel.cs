using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Mfa.Enable.Events;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Mfa.Enable
{
    /// <summary>
    /// Checks a code from the authenticator app against the secret being set up. A verified code
    /// enables the method and hands its recovery codes on.
    /// </summary>
    public class EnableMfaAppVerifyViewModel : B2BMfaScreen, IListen<GotTotpSecretEvent>
    {
        private const int CodeLength = 6;
        private readonly IB2BUserApi _userApi;
        private string _totpSecret;
        private string _verificationCode;
        private bool _isBusy;

        public EnableMfaAppVerifyViewModel(IEvents events, IB2BUserApi userApi, ILog log) : base(events, log)
        {
            _userApi = userApi;
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupAppVerify;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaTotpVerificationScreen();

        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                if (Set(ref _verificationCode, value))
                {
                    ClearMainError();
                    NotifyOfPropertyChange(nameof(CanVerify));
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(ref _isBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanVerify));
                }
            }
        }

        public bool CanVerify => !IsBusy && VerificationCode?.Count(char.IsDigit) == CodeLength;

        public Task Handle(GotTotpSecretEvent e)
        {
            return SyncTask.Run(() => _totpSecret = e.TotpSecret);
        }

        public async void Verify()
        {
            if (!CanVerify)
            {
                return;
            }

            IsBusy = true;
            try
            {
                var recoveryCodes = await _userApi.VerifyTotp(_totpSecret, VerificationCode);
                Log.UiAction(new EnableMfaVerification(MfaType.Totp, true));
                await Events.Publish(new ExpireDataCmd<List<MfaConfigurationItem>>());
                await Events.Publish(new GotMfaRecoveryCodesEvent(MfaType.Totp, recoveryCodes));
                await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupRecoveryCodes));
            }
            catch (RemoteErrorException e)
            {
                Log.UiAction(new EnableMfaVerification(MfaType.Totp, false));
                SetMainErrorWithoutProperties(e.GetTranslatedMessage());
            }
            catch (DomainException)
            {
                Log.UiAction(new EnableMfaVerification(MfaType.Totp, false));
                SetMainErrorWithoutProperties(Texts.ErrorUnableToSetup2fa);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A code typed for one secret is of no use for the next.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            VerificationCode = string.Empty;
            base.OnDeactivate(close);
        }
    }
}
