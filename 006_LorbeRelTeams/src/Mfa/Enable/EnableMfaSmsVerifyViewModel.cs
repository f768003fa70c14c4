using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Authentication.Events;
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
    /// Checks the code sent by SMS to the number entered on the previous step, and sends it again
    /// on request. A verified code enables the method and hands its recovery codes on.
    /// </summary>
    public class EnableMfaSmsVerifyViewModel : B2BMfaScreen, IListen<PhoneNumberEnteredEvent>
    {
        private const int CodeLength = 6;
        private readonly IB2BUserApi _userApi;
        private string _phoneNumber;
        private string _verificationCode;
        private bool _isBusy;

        public EnableMfaSmsVerifyViewModel(IEvents events, IB2BUserApi userApi, ILog log) : base(events, log)
        {
            _userApi = userApi;
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupSmsVerify;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaSmsVerifyScreen();

        public string PhoneNumber
        {
            get => _phoneNumber;
            private set => Set(ref _phoneNumber, value);
        }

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
                    NotifyOfPropertyChange(nameof(CanSendSms));
                }
            }
        }

        public bool CanVerify => !IsBusy && VerificationCode?.Count(char.IsDigit) == CodeLength;

        public bool CanSendSms => !IsBusy;

        public Task Handle(PhoneNumberEnteredEvent e)
        {
            return SyncTask.Run(() => PhoneNumber = e.PhoneNumber);
        }

        /// <summary>
        /// Sends the code again. A number refused now goes back to the number step, which shows it.
        /// </summary>
        public async void SendSms()
        {
            if (!CanSendSms)
            {
                return;
            }

            IsBusy = true;
            ClearMainError();
            try
            {
                await _userApi.GetSmsCode(PhoneNumber);
            }
            catch (InvalidPhoneNumberException e)
            {
                await Events.Publish(new InvalidPhoneNumberEvent(e.GetTranslatedMessage()));
                await Events.Publish(new GoBackCmd());
            }
            catch (RemoteErrorException e)
            {
                SetMainErrorWithoutProperties(e.GetTranslatedMessage());
            }
            catch (DomainException)
            {
                SetMainErrorWithoutProperties(Texts.ErrorUnableToSetup2fa);
            }
            finally
            {
                IsBusy = false;
            }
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
                var recoveryCodes = await _userApi.VerifySms(VerificationCode);
                Log.UiAction(new EnableMfaVerification(MfaType.Sms, true));
                await Events.Publish(new ExpireDataCmd<List<MfaConfigurationItem>>());
                await Events.Publish(new GotMfaRecoveryCodesEvent(MfaType.Sms, recoveryCodes));
                await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupRecoveryCodes));
            }
            catch (RemoteErrorException e)
            {
                Log.UiAction(new EnableMfaVerification(MfaType.Sms, false));
                SetMainErrorWithoutProperties(e.GetTranslatedMessage());
            }
            catch (DomainException)
            {
                Log.UiAction(new EnableMfaVerification(MfaType.Sms, false));
                SetMainErrorWithoutProperties(Texts.ErrorUnableToSetup2fa);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A code sent to one number is of no use for the next.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            VerificationCode = string.Empty;
            base.OnDeactivate(close);
        }
    }
}
