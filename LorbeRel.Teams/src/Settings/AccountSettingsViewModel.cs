/*
 * Mirrors account data and MFA configuration from the events this view model listens to, applying
 * each update through SyncTask.Run. It lets the user log out, start setup of an MFA method, or
 * disable one. Enabling publishes a navigation command for the method's setup screen. Disabling
 * first shows a confirmation dialog whose wording depends on whether MFA is forced and whether the
 * method is the last enabled one. It then calls the user API, publishes an expire command for the
 * MFA item list, and reports the outcome. BusyMfaType marks the method being disabled, and further
 * disable requests are ignored until it clears.
 */
using System;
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
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Mfa;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.Settings
{
    public class AccountSettingsViewModel : SettingsScreen,
        IListen<UserInfoChangedEvent>,
        IListen<UserLoggedInEvent>,
        IListen<UserLoggedOutEvent>,
        IListen<MfaConfigurationChangedEvent>,
        IListen<UserRemoteSettingsChangedEvent>
    {
        private readonly IUser _user;
        private readonly IB2BUserApi _userApi;
        private readonly IDialogs _dialogs;
        /// <summary>
        /// Set only from remote settings. When true, disabling the last enabled method gets the
        /// stronger confirmation dialog and ends in logout instead of an info dialog.
        /// </summary>
        private bool _isMfaForced;
        private string _email;
        private string _organization;
        private bool _isMfaConfigurationLoaded;
        private bool _isMfaEnabled;
        private List<MfaConfigurationItem> _mfaConfigurationItems;
        /// <summary>
        /// Non-null only while DisableMfaMethod runs; GetDisableConfirmation returns early whenever
        /// it has a value.
        /// </summary>
        private MfaType? _busyMfaType;

        public AccountSettingsViewModel(
            IEvents events,
            IUser user,
            ILog log,
            IDialogs dialogs,
            IB2BUserApi userApi) : base(events, log)
        {
            DisplayName = Texts.AccountSettingsTitle;
            _user = user;
            _dialogs = dialogs;
            _userApi = userApi;
        }

        public string Email
        {
            get => _email;
            private set => Set(ref _email, value);
        }

        public string Organization
        {
            get => _organization;
            private set => Set(ref _organization, value);
        }

        public bool IsMfaConfigurationLoaded
        {
            get => _isMfaConfigurationLoaded;
            private set => Set(ref _isMfaConfigurationLoaded, value);
        }

        public bool IsMfaEnabled
        {
            get => _isMfaEnabled;
            private set => Set(ref _isMfaEnabled, value);
        }

        public List<MfaConfigurationItem> MfaConfigurationItems
        {
            get => _mfaConfigurationItems;
            private set => Set(ref _mfaConfigurationItems, value);
        }

        public MfaType? BusyMfaType
        {
            get => _busyMfaType;
            private set => Set(ref _busyMfaType, value);
        }
        
        public async void Logout()
        {
            Log.UiAction(new LogoutByUser());
            await _user.Logout();
        }

        public Task EnableMfaMethod(MfaConfigurationItem mfaConfigurationItem)
        {
            return Events.Publish(new GoToMfaScreenCmd(MapToSetupScreen(mfaConfigurationItem.Method)));
        }

        public void DisableMfaMethod(MfaConfigurationItem mfaConfigurationItem)
        {
            // The lambda is handed to the dialog as its primary button action rather than run
            // here, so nothing is disabled until the dialog invokes it.
            GetDisableConfirmation(mfaConfigurationItem.Method, async () => await DisableMfaMethod(mfaConfigurationItem.Method));
        }

        public Task Handle(UserInfoChangedEvent e)
        {
            return SyncTask.Run(() => Email = e.UserInfo.Email);
        }

        public Task Handle(UserLoggedInEvent e)
        {
            return SyncTask.Run(() => Organization = e.OrganizationId);
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            // Only the loaded flag is cleared; IsMfaEnabled and the previous items stay as they
            // were until the next MfaConfigurationChangedEvent.
            return SyncTask.Run(() => IsMfaConfigurationLoaded = false);
        }

        public Task Handle(MfaConfigurationChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                IsMfaConfigurationLoaded = true;
                // Computed from the unfiltered list, so an enabled Recovery or Unknown entry also
                // counts as MFA being enabled.
                IsMfaEnabled = e.MfaConfigurationItems.Any(x => x.Enabled);
                // Enabled state is the primary sort key and Totp the secondary one. For example,
                // enabled Sms, disabled Totp and enabled Recovery give [Sms, Totp]: Recovery is
                // dropped, and Sms (1,2) sorts before Totp (2,1).
                MfaConfigurationItems = e.MfaConfigurationItems
                    .Where(x => x.Method != MfaType.Unknown
                                && x.Method != MfaType.Recovery) // recovery codes are not controlled here
                    .OrderBy(x => x.Enabled ? 1 : 2) // enabled are placed above disabled
                    .ThenBy(x => x.Method == MfaType.Totp ? 1 : 2) // app is placed above sms
                    .ToList();
            });
        }

        public Task Handle(UserRemoteSettingsChangedEvent e) => SyncTask.Run(() => _isMfaForced = e.UserRemoteSettings.ForceMfa);

        protected override void OnActivate()
        {
            base.OnActivate();
            Log.UiAction(new OpenAccountPreferences());
        }

        private void GetDisableConfirmation(MfaType mfaType, Func<Task> disableAction)
        {
            if (BusyMfaType.HasValue) return;

            GeneralDialogViewModel dialog;
            // Recovery entries were filtered out of MfaConfigurationItems, so they never count as
            // another enabled method here. For example, with forced MFA and only Sms enabled,
            // disabling Sms shows the forced warning.
            if (_isMfaForced && !MfaConfigurationItems.Any(x => x.Enabled && x.Method != mfaType))
            {
                dialog = new GeneralDialogViewModel(
                    title: () => Texts.Disable2faLastForcedConfirmTitle,
                    description: () => Texts.Disable2faLastForcedConfirmDescription,
                    primaryButtonText: () => Texts.ButtonIUnderstand,
                    secondaryButtonText: () => Texts.ButtonCancel,
                    primaryButtonAction: disableAction);
            }
            else
            {
                System.Linq.Expressions.Expression<Func<string>> messageExpression;
                // Only Totp and Sms have confirmation text. Any other type throws before a dialog
                // is shown.
                switch (mfaType)
                {
                    case MfaType.Totp:
                        messageExpression = () => Texts.Disable2faConfirmAppDescription;
                        break;
                    case MfaType.Sms:
                        messageExpression = () => Texts.Disable2faConfirmSmsDescription;
                        break;
                    default:
                        throw new NotSupportedException($"{nameof(AccountSettingsViewModel)} has no disable case for {mfaType}");
                }

                dialog = new GeneralDialogViewModel(
                    title: () => Texts.DialogTitleAreYouSure,
                    description: messageExpression,
                    primaryButtonText: () => Texts.ButtonYes,
                    secondaryButtonText: () => Texts.ButtonCancel,
                    primaryButtonAction: disableAction);
            }

            _dialogs.Show(dialog);
        }

        private async Task DisableMfaMethod(MfaType mfaType)
        {
            // Set before the API call and cleared in finally, so the busy guard is released even
            // when the call throws.
            BusyMfaType = mfaType;
            try
            {
                Log.UiAction(new DisableMfa(mfaType));
                await _userApi.DisableMfaMethod(mfaType);
                await Events.Publish(new ExpireDataCmd<List<MfaConfigurationItem>>());
                // The test excludes the method just disabled. It therefore gives the same answer
                // whether the list still holds the state before disabling or has already been
                // refreshed after the publish above.
                if (MfaConfigurationItems.Any(x => x.Enabled && x.Method != mfaType))
                {
                    _dialogs.ShowError(
                        MapToDisabledTitle(mfaType),
                        null,
                        () => Texts.Disable2faAlternativeDisabledDescription,
                        null,
                        () => Texts.ButtonOk,
                        false,
                        true);
                }
                else if (_isMfaForced)
                {
                    // Forced MFA with no enabled method left ends the session instead of showing a
                    // dialog.
                    await _user.Logout();
                }
                else
                {
                    _dialogs.ShowError(
                        MapToDisabledTitle(mfaType),
                        null,
                        () => Texts.Disable2faLastOneDisabledDescription,
                        null,
                        () => Texts.ButtonOk,
                        false,
                        true);
                }
            }
            catch (RemoteErrorException e)
            {
                // Remote errors show the server's translated message, while other domain errors at
                // 228 get the default description. Both reuse the setup-error title.
                _dialogs.ShowError(
                    title: () => Texts.ErrorUnableToSetup2fa,
                    description: e.GetTranslatedMessageExpression());
            }
            catch (DomainException ex)
            {
                _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUnableToSetup2fa, null, ex);
            }
            finally
            {
                BusyMfaType = null;
            }
        }

        /// <summary>
        /// Totp maps to the app intro screen and Sms to phone number entry. Other types throw from
        /// EnableMfaMethod before anything is published.
        /// </summary>
        private static MfaScreenType MapToSetupScreen(MfaType mfaType)
        {
            switch (mfaType)
            {
                case MfaType.Totp:
                    return MfaScreenType.SetupAppIntro;
                case MfaType.Sms:
                    return MfaScreenType.SetupSmsPhoneNumber;
                default:
                    throw new NotImplementedException($"{nameof(AccountSettingsViewModel)} has no setup case for {mfaType}");
            }
        }

        /// <summary>
        /// Provides the dialog title after a successful disable, for both the
        /// alternative-still-enabled and last-one-disabled outcomes. Other types throw inside the
        /// try, and no catch clause there handles NotImplementedException.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<string>> MapToDisabledTitle(MfaType mfaType)
        {
            switch (mfaType)
            {
                case MfaType.Totp:
                    return () => Texts.Disable2faAlternativeDisabledAppTitle;
                case MfaType.Sms:
                    return () => Texts.Disable2faAlternativeDisabledSmsTitle;
                default:
                    throw new NotImplementedException($"{nameof(AccountSettingsViewModel)} has no disabled message case for {mfaType}");
            }
        }
    }
}
