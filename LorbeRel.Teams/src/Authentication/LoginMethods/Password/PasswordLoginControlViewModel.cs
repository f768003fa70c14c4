/*
 * Drives an email-and-password sign-in form: SignInAsync validates the username, calls IUser.Login
 * with a fresh cancellation token and turns each failure into a form error. A PropertyChanged
 * handler re-raises CanSignIn and IsPasswordEmpty when their inputs change. Editing either
 * credential first calls ClearAssociatedProperties, and changing the organization empties the
 * username. Deactivation cancels any pending login and clears both fields.
 */
using LorbeRel.Teams.Authentication.Events;
using System;
using System.Security;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.Authentication.LoginMethods.Password
{
    public class PasswordLoginControlViewModel : B2BSingleAuthenticationTypeScreen
    {
        private readonly IUser _user;
        private CancellationTokenSource _cancellationTokenSource;
        private string _organization;
        private string _username;
        private SecureString _password;
        private bool _isBusy;

        private readonly Regex _usernameRegex = new Regex(
            @"\A(?:[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?)\Z");

        public PasswordLoginControlViewModel(IEvents events,
            IUser user, ILog log) : base(events, log)
        {
            _user = user;

            // CanSignIn depends on both credentials and IsPasswordEmpty depends on Password alone,
            // so they are re-raised here and the setters don't need to raise them.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Username) ||
                    args.PropertyName == nameof(Password))
                {
                    NotifyOfPropertyChange(nameof(CanSignIn));
                }

                if (args.PropertyName == nameof(Password))
                {
                    NotifyOfPropertyChange(nameof(IsPasswordEmpty));
                }
            };
        }

        public override AuthenticationMethodType AuthenticationType { get; } = AuthenticationMethodType.EmailPassword;

        public string Organization
        {
            get => _organization;
            private set
            {
                // Only a real change clears the username, so setting the same organization id
                // again keeps what was typed.
                if (Set(ref _organization, value))
                {
                    Username = string.Empty;
                }
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                ClearAssociatedProperties();
                if (Set(ref _username, value?.Trim()) && HasSingleErrorFor(nameof(Username)))
                {
                    SilentValidateUsername();
                }
            }
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                ClearAssociatedProperties();
                Set(ref _password, value);
            }
        }

        /// <summary>
        /// A null or zero-length password counts as empty: null?.Length &gt; 0 is false, and
        /// negating it gives true.
        /// </summary>
        public bool IsPasswordEmpty => !(Password?.Length > 0);

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// The username needs more than two characters, so "abc" passes and "ab" does not, and the
        /// password must be non-empty. A null value for either gives false.
        /// </summary>
        public bool CanSignIn => Username?.Length > 2 && Password?.Length > 0;

        public async Task SignInAsync()
        {
            // Prevents a second login from starting while one is still pending.
            if (IsBusy)
            {
                return;
            }

            // ValidateUsername runs first, so its error is shown even when the username is too
            // short for CanSignIn.
            if (!ValidateUsername() || !CanSignIn)
            {
                return;
            }

            IsBusy = true;
            Log.UiAction(UiIntent.Click, AuthenticationType.ToString());
            // The local copy lets the finally block check whether this call still owns the field,
            // because CancelSignIn or a later attempt may have nulled or replaced it.
            CancellationTokenSource cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                try
                {
                    await _user.Login(Organization, Username, Password, cancellationTokenSource.Token);
                    Log.UiAction(new LoginWithPasswordAttempt(true));
                }
                finally
                {
                    if (cancellationTokenSource == _cancellationTokenSource)
                    {
                        _cancellationTokenSource = null;
                    }
                }

                // Reached only after a successful login.
                Username = string.Empty;
            }
            catch (OperationCanceledException)
            {
                // A cancellation is only logged: no form error is set and no attempt result is
                // recorded.
                Log.Info("SignIn cancelled");
                return;
            }
            catch (RemoteErrorException e)
            {
                // The translated remote message is attached to both Username and Password.
                SetMainErrorForTwoPropertiesAtOnce(e.GetTranslatedMessage(), nameof(Username), nameof(Password));
                Log.UiAction(new LoginWithPasswordAttempt(false));
                return;
            }
            catch (Exception e) when (e is DomainException || e is NotSupportedException)
            {
                // These failures show a generic message that is tied to no field. Any other
                // exception propagates after IsBusy is reset.
                SetMainErrorWithoutProperties(Texts.ErrorUnableToLogin);
                Log.UiAction(new LoginWithPasswordAttempt(false));
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns void for callers that need a void method. An exception escaping SignInAsync is
        /// raised on the synchronization context rather than returned.
        /// </summary>
        public async void SignIn()
        {
            await SignInAsync();
        }

        private void CancelSignIn()
        {
            // Nulling the field makes the finally block in SignInAsync see a mismatch, so it
            // leaves the field alone.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }

        public override void SetConfig(string organizationId)
        {
            Organization = organizationId;
        }

        public override void AutoStartFromLoginMethodSelect()
        {
            //Do nothing, auto start continue during email input
        }

        protected override void OnDeactivate(bool close)
        {
            CancelSignIn();
            // Clears both credentials held by the screen, and each setter also calls
            // ClearAssociatedProperties.
            Username = null;
            Password = null;
            base.OnDeactivate(close);
        }

        public bool ValidateUsername()
        {
            ClearSinglePropertyError();
            return SilentValidateUsername();
        }

        private bool SilentValidateUsername()
        {
            // Null or short usernames count as valid here and set no error. CanSignIn still stops
            // SignInAsync for them.
            if (Username == null || Username.Length <= 2)
            {
                return true;
            }

            bool isValidUserName = _usernameRegex.IsMatch(Username);
            if (isValidUserName)
            {
                // A match clears the error, so a corrected address removes the message at once.
                ClearSinglePropertyError();
                return isValidUserName;
            }

            SetSinglePropertyError(Texts.ErrorEmailValidationText, nameof(Username));
            return isValidUserName;
        }
    }
}
