/*
 * Starts the authenticator app setup. Continue asks the user API for a new TOTP secret, publishes
 * it, and only then moves to the scan screen. On failure the screen stays where it is and shows
 * either the server's translated message or the generic setup error.
 */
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
    /// First step of the authenticator app setup. Continuing fetches a new secret, which the scan
    /// and verify steps receive through GotTotpSecretEvent.
    /// </summary>
    public class EnableMfaAppIntroViewModel : B2BMfaScreen
    {
        private readonly IB2BUserApi _userApi;
        private bool _isBusy;

        public EnableMfaAppIntroViewModel(IEvents events, IB2BUserApi userApi, ILog log) : base(events, log)
        {
            _userApi = userApi;
        }

        public override MfaScreenType MfaScreenType => MfaScreenType.SetupAppIntro;

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaTotpAppDownloadScreen();

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(ref _isBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanContinue));
                }
            }
        }

        /// <summary>
        /// This is re-evaluated through IsBusy's change notification.
        /// </summary>
        public bool CanContinue => !IsBusy;

        /// <summary>
        /// This method returns void, so nothing awaits it. Exceptions other than the two caught
        /// types are not handled here.
        /// </summary>
        public async void Continue()
        {
            // A second call while the request is still running is ignored.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            // Errors from an earlier attempt are cleared before a new one starts.
            ClearAllErrors();
            try
            {
                var totpSecret = await _userApi.GetTotpSecret();
                // The secret is published before navigating, so the scan and verify screens
                // already hold it when the scan screen opens.
                await Events.Publish(new GotTotpSecretEvent(totpSecret));
                await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupAppScanCode));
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
                // This is reset whatever the outcome, so Continue becomes possible again.
                IsBusy = false;
            }
        }
    }
}
