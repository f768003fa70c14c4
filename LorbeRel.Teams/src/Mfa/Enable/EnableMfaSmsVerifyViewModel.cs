/*
 * Second step of setting up SMS two-factor authentication. The number entered on the previous step
 * arrives by PhoneNumberEnteredEvent and is kept in PhoneNumber. SendSms asks the user API to send
 * a code to that number again. The entered code is checked through the VerifyCode override, which
 * hands it to the same API. CanSendSms follows the base class's IsBusy, so a send in progress
 * blocks another.
 */
using System.Collections.Generic;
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
    /// on request.
    /// </summary>
    public class EnableMfaSmsVerifyViewModel : BaseEnableMfaVerifyViewModel, IListen<PhoneNumberEnteredEvent>
    {
        private readonly IB2BUserApi _userApi;
        private string _phoneNumber;

        public EnableMfaSmsVerifyViewModel(IEvents events, IB2BUserApi userApi, ILog log) : base(events, log)
        {
            _userApi = userApi;

            // CanSendSms is computed from IsBusy and raises no change of its own, so this handler
            // raises it whenever IsBusy changes; without it a bound send button would keep its old
            // state.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(IsBusy))
                {
                    NotifyOfPropertyChange(nameof(CanSendSms));
                }
            };
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupSmsVerify;

        protected override MfaType MfaType => MfaType.Sms;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaSmsVerifyScreen();

        public string PhoneNumber
        {
            get => _phoneNumber;
            private set => Set(ref _phoneNumber, value);
        }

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
            // An error left by an earlier attempt is removed before the new request.
            ClearMainError();
            try
            {
                await _userApi.GetSmsCode(PhoneNumber);
            }
            catch (InvalidPhoneNumberException e)
            {
                // The message is published and awaited before GoBackCmd, so the number step has it
                // before the screen changes.
                await Events.Publish(new InvalidPhoneNumberEvent(e.GetTranslatedMessage()));
                await Events.Publish(new GoBackCmd());
            }
            catch (RemoteErrorException e)
            {
                SetMainErrorWithoutProperties(e.GetTranslatedMessage());
            }
            catch (DomainException)
            {
                // Any other domain failure shows the general setup error instead of a server
                // message.
                SetMainErrorWithoutProperties(Texts.ErrorUnableToSetup2fa);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override Task<List<string>> VerifyCode(string verificationCode) => _userApi.VerifySms(verificationCode);
    }
}
