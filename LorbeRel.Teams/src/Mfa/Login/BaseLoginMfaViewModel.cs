using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Authentication.Events;
using LorbeRel.Teams.Authentication.Organization;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.General.Helpers;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Resources;
using IUser = LorbeRel.Teams.Domain.User.IUser;

namespace LorbeRel.Teams.Mfa.Login
{
    /// <summary>
    /// Shared flow of the sign-in's two-factor screens. The code is checked before it is sent, a
    /// rejected code shows the server's error, an expired two-factor token returns to the sign-in
    /// methods, and the screen can switch to another method the user has enabled.
    /// </summary>
    public abstract class BaseLoginMfaViewModel :
        B2BMfaScreen,
        IListen<AuthenticationMethodsLoadedEvent>,
        IListen<MustEnterMfaCmd>
    {
        private readonly IUser _user;
        private readonly B2BValidationHelper _codeValidation;
        private List<MfaConfigurationItem> _enabledMfa = new List<MfaConfigurationItem>();
        private CancellationTokenSource _cancellationTokenSource;
        private string _organization;
        private string _code;
        private bool _isBusy;

        /// <summary>
        /// Without a code validation, any code that is not blank is sent, without its outer spaces.
        /// </summary>
        protected BaseLoginMfaViewModel(IEvents events, IUser user, ILog log, B2BValidationHelper codeValidation = null)
            : base(events, log)
        {
            _user = user;
            _codeValidation = codeValidation;

            if (_codeValidation != null)
            {
                _codeValidation.ValidationErrorOccured += (sender, error) => SetSinglePropertyError(error.errorMessage, error.propertyName);
            }

            // CanVerify is computed, so its change is raised whenever an input it reads changes.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Code) ||
                    args.PropertyName == nameof(IsBusy))
                {
                    NotifyOfPropertyChange(nameof(CanVerify));
                }
            };
        }

        protected abstract MfaType MfaType { get; }

        protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowLoginMfaCodeScreen(MfaType);

        /// <summary>
        /// The methods the user has enabled, as the last sign-in that asked for a code listed them.
        /// </summary>
        protected IEnumerable<MfaConfigurationItem> EnabledMfa => _enabledMfa;

        public string Code
        {
            get => _code;
            set
            {
                // A new code drops the previous attempt's error; a rejected character then sets
                // its own.
                ClearAllErrors();
                Set(ref _code, _codeValidation != null ? _codeValidation.FixValue(value) : value);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }

        public bool CanVerify => !IsBusy && (_codeValidation != null
                                     ? _codeValidation.IsRequiredLength(Code ?? string.Empty)
                                     : !string.IsNullOrWhiteSpace(Code));

        public bool CanUseApp => IsEnabled(MfaType.Totp);

        public bool CanUseSms => IsEnabled(MfaType.Sms);

        public bool CanUseRecoveryCode => IsEnabled(MfaType.Recovery);

        public async Task VerifyAsync()
        {
            if (!CanVerify)
            {
                return;
            }

            IsBusy = true;
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                await _user.LoginMfa(_organization, Code.Trim(), MfaType, cancellationTokenSource.Token);
                Log.UiAction(new LoginMfaVerify(MfaType, true));
                Code = string.Empty;
            }
            catch (OperationCanceledException)
            {
                Log.Info("LoginMfa cancelled");
            }
            catch (InvalidMultiFactorTokenException)
            {
                // The sign-in's two-factor token has expired, so the sign-in starts again.
                Log.UiAction(new LoginMfaVerify(MfaType, false));
                await Events.Publish(new GoToSelectedLoginFromMfaCmd(true));
            }
            catch (RemoteErrorException e)
            {
                SetSinglePropertyError(e.GetTranslatedMessage(), nameof(Code));
                Log.UiAction(new LoginMfaVerify(MfaType, false));
            }
            catch (Exception e) when (e is DomainException || e is NotSupportedException)
            {
                SetMainErrorWithoutProperties(Texts.ErrorUnableToLogin);
                Log.UiAction(new LoginMfaVerify(MfaType, false));
            }
            finally
            {
                if (cancellationTokenSource == _cancellationTokenSource)
                {
                    _cancellationTokenSource = null;
                }

                IsBusy = false;
            }
        }

        public async void Verify()
        {
            await VerifyAsync();
        }

        public void UseApp()
        {
            Events.PublishAndForget(new GoToMfaScreenCmd(MfaScreenType.LoginApp));
        }

        public void UseSms()
        {
            Events.PublishAndForget(new GoToMfaLoginSmsCmd());
        }

        public void UseRecoveryCode()
        {
            Events.PublishAndForget(new GoToMfaScreenCmd(MfaScreenType.LoginRecoveryCode));
        }

        public void GoToSelectedLogin()
        {
            Events.PublishAndForget(new GoToSelectedLoginFromMfaCmd(false));
        }

        public Task Handle(AuthenticationMethodsLoadedEvent e) => SyncTask.Run(() =>
        {
            _organization = e.OrganizationId;
        });

        public Task Handle(MustEnterMfaCmd e) => SyncTask.Run(() =>
        {
            _enabledMfa = e.SupportedMfaList.ToList();
            // Every guard and shown value that reads the list is read again.
            NotifyOfPropertyChange(string.Empty);
        });

        /// <summary>
        /// Leaving the screen stops a pending verification and forgets the code.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
            Code = string.Empty;
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Authenticator and SMS codes are six digits.
        /// </summary>
        protected static B2BValidationHelper CreateSixDigitsValidation()
        {
            return new B2BValidationHelper(6, Texts.API_1007_INVALID_TWO_FACTOR_CODE, c => c >= '0' && c <= '9');
        }

        private bool IsEnabled(MfaType mfaType)
        {
            return _enabledMfa.Any(m => m.Method == mfaType);
        }
    }
}
