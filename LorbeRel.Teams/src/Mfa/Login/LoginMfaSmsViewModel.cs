/*
 * Adds sending of the sign-in SMS to the shared two-factor sign-in flow. GoToMfaLoginSmsCmd and
 * SendSms both go through SendSmsAsync, and IsSending keeps that to one request at a time. Code
 * entry, verification and switching methods stay in the base class.
 */
using System.Linq;
using System.Threading.Tasks;
using LorbeRel.Teams.Authentication.Events;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Resources;
using IUser = LorbeRel.Teams.Domain.User.IUser;

namespace LorbeRel.Teams.Mfa.Login
{
    /// <summary>
    /// Sign-in with a code sent by SMS. Coming to this screen by GoToMfaLoginSmsCmd sends the SMS;
    /// coming back to it does not, and SendSms sends it again.
    /// </summary>
    public class LoginMfaSmsViewModel : BaseLoginMfaViewModel, IListen<GoToMfaLoginSmsCmd>
    {
        private readonly IB2BAuthenticationApi _authenticationApi;
        /// <summary>
        /// Kept apart from the base class's IsBusy: CanVerify reads only IsBusy, so a code can be
        /// verified while an SMS is still being sent.
        /// </summary>
        private bool _isSending;

        public LoginMfaSmsViewModel(IEvents events, IUser user, IB2BAuthenticationApi authenticationApi, ILog log)
            : base(events, user, log, CreateSixDigitsValidation())
        {
            _authenticationApi = authenticationApi;
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.LoginSms;

        protected override MfaType MfaType => MfaType.Sms;

        /// <summary>
        /// The masked number the SMS goes to.
        /// </summary>
        public string PhoneNumber => EnabledMfa.FirstOrDefault(m => m.Method == MfaType.Sms)?.MaskedPhoneNumber;

        public bool IsSending
        {
            get => _isSending;
            private set => Set(ref _isSending, value);
        }

        /// <summary>
        /// Returns the send's task, so a publisher that awaits the command waits until the request
        /// ends.
        /// </summary>
        public Task Handle(GoToMfaLoginSmsCmd e) => SendSmsAsync();

        public async Task SendSmsAsync()
        {
            // A request made while one is pending is dropped, not queued.
            if (IsSending)
            {
                return;
            }

            IsSending = true;
            try
            {
                await _authenticationApi.SendMfaSms();
            }
            catch (InvalidMultiFactorTokenException)
            {
                // An expired two-factor token returns to the sign-in methods, as a failed
                // verification in the base class does.
                await Events.Publish(new GoToSelectedLoginFromMfaCmd(true));
            }
            catch (RemoteErrorException e)
            {
                SetMainErrorWithoutProperties(e.GetTranslatedMessage());
            }
            catch (DomainException)
            {
                SetMainErrorWithoutProperties(Texts.ErrorUnableToLogin);
            }
            finally
            {
                IsSending = false;
            }
        }

        public async void SendSms()
        {
            await SendSmsAsync();
        }
    }
}
