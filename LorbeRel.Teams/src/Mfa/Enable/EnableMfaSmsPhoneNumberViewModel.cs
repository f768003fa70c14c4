/*
 * First step of the SMS setup. SendCode asks the user API to send a code to the trimmed number,
 * publishes the number for the verify step, and then moves to the SMS verify screen. A refused
 * number is republished as InvalidPhoneNumberEvent, which this screen also handles by putting the
 * message on the PhoneNumber field. Other server errors and domain failures are shown as the main
 * error.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api;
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
    /// First step of the SMS setup: sends a code to the number entered. A number the server
    /// refuses is shown on the field, whichever step sent it (InvalidPhoneNumberEvent).
    /// </summary>
    public class EnableMfaSmsPhoneNumberViewModel : B2BMfaScreen, IListen<InvalidPhoneNumberEvent>
    {
        private readonly IB2BUserApi _userApi;
        private string _phoneNumber;
        private bool _isBusy;

        public EnableMfaSmsPhoneNumberViewModel(IEvents events, IB2BUserApi userApi, ILog log) : base(events, log)
        {
            _userApi = userApi;
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupSmsPhoneNumber;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaPhoneInputScreen();

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                // The value is stored trimmed, so input made only of spaces becomes empty and
                // CanSendCode turns false.
                if (Set(ref _phoneNumber, value?.Trim()))
                {
                    // Any edit clears both the field error and the main error.
                    ClearAllErrors();
                    NotifyOfPropertyChange(nameof(CanSendCode));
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
                    NotifyOfPropertyChange(nameof(CanSendCode));
                }
            }
        }

        /// <summary>
        /// This is re-evaluated when PhoneNumber or IsBusy changes.
        /// </summary>
        public bool CanSendCode => !IsBusy && !string.IsNullOrEmpty(PhoneNumber);

        public Task Handle(InvalidPhoneNumberEvent e)
        {
            return SyncTask.Run(() => SetSinglePropertyError(e.ErrorMessage, nameof(PhoneNumber)));
        }

        /// <summary>
        /// This method returns void, so nothing awaits it. Exceptions other than the three caught
        /// types are not handled here.
        /// </summary>
        public async void SendCode()
        {
            if (!CanSendCode)
            {
                return;
            }

            IsBusy = true;
            // Errors from an earlier attempt are cleared before a new request starts.
            ClearAllErrors();
            try
            {
                await _userApi.GetSmsCode(PhoneNumber);
                // The number is published before navigation, so the verify screen holds it when it
                // opens.
                await Events.Publish(new PhoneNumberEnteredEvent(PhoneNumber));
                await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupSmsVerify));
            }
            catch (InvalidPhoneNumberException e)
            {
                // The message goes out as an event instead of being set here; this screen's own
                // Handle then places it on the field.
                await Events.Publish(new InvalidPhoneNumberEvent(e.GetTranslatedMessage()));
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
                // This is reset whatever the outcome, so sending becomes possible again.
                IsBusy = false;
            }
        }
    }
}
