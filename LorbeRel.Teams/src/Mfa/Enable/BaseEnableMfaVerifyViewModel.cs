/*
 * Runs the verify step shared by the two-factor setups. A subclass supplies the method type and
 * the server call that checks the code. This class decides when Verify is allowed, runs the call,
 * and on success expires the cached MFA configuration, publishes the recovery codes and moves to
 * the recovery codes screen. A failure is logged as an unsuccessful verification and shown as the
 * main error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
    /// Last step of a two-factor setup: checks the six-digit code. A verified code enables the
    /// method and hands its recovery codes on.
    /// </summary>
    public abstract class BaseEnableMfaVerifyViewModel : B2BMfaScreen
    {
        private const int CodeLength = 6;
        private string _verificationCode;
        private bool _isBusy;

        protected BaseEnableMfaVerifyViewModel(IEvents events, ILog log) : base(events, log)
        {
        }

        protected abstract MfaType MfaType { get; }

        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                // Set returns true only on a real change, so assigning the same text keeps the
                // current error.
                if (Set(ref _verificationCode, value))
                {
                    // Editing the code clears the error left by a failed attempt.
                    ClearMainError();
                    NotifyOfPropertyChange(nameof(CanVerify));
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            protected set
            {
                if (Set(ref _isBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanVerify));
                }
            }
        }

        /// <summary>
        /// Only digits are counted, so "123 456" passes with six digits. A null code gives null,
        /// which never equals 6, so verifying stays off.
        /// </summary>
        public bool CanVerify => !IsBusy && VerificationCode?.Count(char.IsDigit) == CodeLength;

        /// <summary>
        /// This method returns void, so no caller can await it. Exceptions other than the two
        /// caught types are not handled here.
        /// </summary>
        public async void Verify()
        {
            if (!CanVerify)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // The text is sent as typed, spaces included, not only its digits.
                var recoveryCodes = await VerifyCode(VerificationCode);
                Log.UiAction(new EnableMfaVerification(MfaType, true));
                // These steps run in order. The cached configuration is expired and the codes are
                // published before navigation, so the recovery codes screen already holds them
                // when it opens.
                await Events.Publish(new ExpireDataCmd<List<MfaConfigurationItem>>());
                await Events.Publish(new GotMfaRecoveryCodesEvent(MfaType, recoveryCodes));
                await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupRecoveryCodes));
            }
            catch (RemoteErrorException e)
            {
                Log.UiAction(new EnableMfaVerification(MfaType, false));
                // The server's translated message is shown in place of the generic text.
                SetMainErrorWithoutProperties(e.GetTranslatedMessage());
            }
            catch (DomainException)
            {
                Log.UiAction(new EnableMfaVerification(MfaType, false));
                // Any other domain failure shows the generic setup error.
                SetMainErrorWithoutProperties(Texts.ErrorUnableToSetup2fa);
            }
            finally
            {
                // This is reset on success and on failure, so Verify becomes possible again.
                IsBusy = false;
            }
        }

        protected abstract Task<List<string>> VerifyCode(string verificationCode);

        /// <summary>
        /// A code typed for one secret or number is of no use for the next.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            VerificationCode = string.Empty;
            base.OnDeactivate(close);
        }
    }
}
