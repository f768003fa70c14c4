/*
 * Drives a single third-party sign-in for one organization. SetConfig stores the organization.
 * SignInAsync then asks the user service to log in with the provider derived from
 * AuthenticationType, whether the user starts it or AutoStartFromLoginMethodSelect does. IsBusy
 * blocks overlapping attempts, and each attempt gets its own cancellation source so TryAgain and
 * deactivation can abort the running call. A failure is logged as analytics and shown as an error
 * dialog; if the screen was reached from the method selection, a GoBackCmd follows.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LorbeRel.Teams.Authentication.Events;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Resources;
using IUser = LorbeRel.Teams.Domain.User.IUser;

namespace LorbeRel.Teams.Authentication.LoginMethods
{
    public abstract class Base3rdPartyLoginViewModel : B2BSingleAuthenticationTypeScreen
    {
        private readonly IUser _user;
        private readonly IDialogs _dialogs;

        /// <summary>
        /// Set by TryAgain while an attempt runs; the finally block of SignInAsync reads it after
        /// the cancelled attempt unwinds and starts a new one.
        /// </summary>
        private bool _wantToRetry;
        private CancellationTokenSource _authenticationCancellation;
        private string _organization;
        private bool _isBusy;
        /// <summary>
        /// True when the method selection opened this screen, so a failed login navigates back to
        /// it; reset on deactivation.
        /// </summary>
        private bool _isFromLoginMethodSelect;

        protected Base3rdPartyLoginViewModel(IEvents events, IUser user, IDialogs dialogs, ILog log) : base(events, log)
        {
            _user = user;
            _dialogs = dialogs;
        }
        
        public string Organization
        {
            get => _organization;
            private set => Set(ref _organization, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }
        
        public bool IsFromLoginMethodSelect
        {
            get => _isFromLoginMethodSelect;
            private set => Set(ref _isFromLoginMethodSelect, value);
        }

        public async Task SignInAsync()
        {
            // Calls made while an attempt runs are ignored; TryAgain relies on this and on
            // _wantToRetry to restart once the current attempt ends.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            // Cleared so a retry request that this new attempt already honours does not start
            // another one.
            _wantToRetry = false;

            Log.UiAction(UiIntent.LoginType, AuthenticationType.ToString());
            try
            {
                _authenticationCancellation?.Cancel();
                _authenticationCancellation = new CancellationTokenSource();
                await _user.LoginWith3rdParty(Organization, AuthenticationType.ToAuthenticationProvider(), _authenticationCancellation.Token);
                Log.UiAction(CreateLoginAttemptAnalyticsEvent(true));
            }
            catch (OperationCanceledException)
            {
                Log.Info($"LoginWith{AuthenticationType.ToString()} cancelled");
            }
            catch (MustSetupMfaException)
            {
                // MFA outcomes are not treated as failures: no analytics, navigation or dialog
                // happens here.
                Log.Info($"LoginWith{AuthenticationType.ToString()} MustSetupMfaException ignored");
            }
            catch (MustEnterMfaException)
            {
                Log.Info($"LoginWith{AuthenticationType.ToString()} MustEnterMfaException ignored");
            }
            catch (RemoteErrorException rex)
            {
                // Failure path order is analytics, then navigation back, then the dialog;
                // RemoteErrorException supplies its translated message as the description.
                Log.UiAction(CreateLoginAttemptAnalyticsEvent(false));
                await GoToInitialLoginWindow();
                _dialogs.ShowError(
                    () => Texts.ErrorUnableToLogin,
                    description: rex.GetTranslatedMessageExpression());
            }
            catch (DomainException ex)
            {
                Log.UiAction(CreateLoginAttemptAnalyticsEvent(false));
                await GoToInitialLoginWindow();
                _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUnableToLogin, ex: ex);
            }
            finally
            {
                IsBusy = false;

                // Example: TryAgain during a running attempt cancels it, the attempt ends in the
                // OperationCanceledException branch, IsBusy becomes false here, and if the screen
                // is still active SignIn starts a fresh attempt.
                if (_wantToRetry && IsActive)
                {
                    SignIn();
                }
            }
            
            async Task GoToInitialLoginWindow()
            {
                // A direct entry has no selection screen to return to, so it stays on this screen.
                if (IsFromLoginMethodSelect)
                {
                    await Events.Publish(new GoBackCmd());
                }
            }
        }

        public async void SignIn()
        {
            await SignInAsync();
        }

        /// <summary>
        /// When idle, SignIn starts at once and SignInAsync clears the flag; when busy, the
        /// cancelled attempt restarts itself through the flag.
        /// </summary>
        public void TryAgain()
        {
            CancelLogin();
            _wantToRetry = true;
            SignIn();
        }

        public override async void AutoStartFromLoginMethodSelect()
        {
            await AutoStartFromLoginMethodSelectAsync();
        }
        
        public async Task AutoStartFromLoginMethodSelectAsync()
        {
            IsFromLoginMethodSelect = true;
            await SignInAsync();
        }

        public override void SetConfig(string organizationId)
        {
            Organization = organizationId;
        }

        /// <summary>
        /// Leaving the screen aborts any running login; the retry in SignInAsync also requires
        /// IsActive.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            IsFromLoginMethodSelect = false;
            CancelLogin();
            base.OnDeactivate(close);
        }

        private void CancelLogin()
        {
            _authenticationCancellation?.Cancel();
            _authenticationCancellation = null;
        }

        /// <summary>
        /// Built with true after a successful login and false after a remote or domain failure;
        /// cancellation and MFA outcomes log none.
        /// </summary>
        protected abstract AnalyticEventBase CreateLoginAttemptAnalyticsEvent(bool successful);
    }
}
