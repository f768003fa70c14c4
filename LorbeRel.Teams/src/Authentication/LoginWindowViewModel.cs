/*
 * Hosts the login flow in one window and switches the active screen in response to published
 * commands and events. The screens are organization entry, the multiple-method chooser, a single
 * method screen or an MFA screen. Every activated screen is pushed onto a history stack, which
 * drives CanGoBack, GoBackCmd and the return from MFA to the last non-MFA screen. Login and logout
 * events keep a flag that decides whether closing asks to quit the application and whether leaving
 * MFA logs out instead of navigating. An MFA request that arrives while the window is inactive is
 * stored and shown first on the next activation.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Authentication.Events;
using LorbeRel.Teams.Authentication.Organization;
using LorbeRel.Teams.Authentication.LoginMethods.Multiple;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.General.Screens;
using LorbeRel.Teams.Mfa;
using LorbeRel.Teams.Resources;
using IShutdown = LorbeRel.Teams.Domain.Shutdown.IShutdown;
using IUser = LorbeRel.Teams.Domain.User.IUser;

namespace LorbeRel.Teams.Authentication
{
    public class LoginWindowViewModel :
        B2BConductor,
        IOnlyOneActiveWindow,
        IListen<AuthenticationMethodsLoadedEvent>,
        IListen<GoBackCmd>,
        IListen<GoToSingleAuthMethodAndStartCmd>,
        IListen<GoToMfaScreenCmd>,
        IListen<MustEnterMfaCmd>,
        IListen<MustSetupMfaCmd>,
        IListen<GoToSelectedLoginFromMfaCmd>,
        IListen<UserLoggedInEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IUser _user;
        private readonly IDialogs _dialogs;
        private readonly OrganizationViewModel _organizationViewModel;
        private readonly MultipleLoginViewModel _multipleLoginViewModel;
        private readonly IEnumerable<B2BSingleAuthenticationTypeScreen> _authenticationMethodsViewModels;
        private readonly IEnumerable<B2BMfaScreen> _mfaViewModels;
        private readonly IShutdown _shutdown;
        /// <summary>
        /// Holds the active screen on top; only ActivateItem pushes, so re-activating a popped
        /// screen puts it back.
        /// </summary>
        private readonly Stack<B2BScreen> _historyScreens = new Stack<B2BScreen>();
        /// <summary>
        /// Shown on the next activation instead of the organization screen; set when an MFA screen
        /// is requested while the window is inactive.
        /// </summary>
        private B2BScreen _startingViewModel;
        private bool _isForceClosing;
        /// <summary>
        /// Maintained by UserLoggedInEvent and UserLoggedOutEvent; read when closing and when
        /// leaving MFA.
        /// </summary>
        private bool _isUserLoggedIn;
        private bool _canGoBack;

        public LoginWindowViewModel(
            OrganizationViewModel organizationViewModel,
            MultipleLoginViewModel multipleLoginViewModel,
            IEnumerable<B2BSingleAuthenticationTypeScreen> authenticationMethodsViewModels,
            IEnumerable<B2BMfaScreen> mfaViewModels,
            IUser user,
            IShutdown shutdown,
            IDialogs dialogs,
            IEvents events,
            ILog log) : base(events, log)
        {
            _user = user;
            _shutdown = shutdown;
            _dialogs = dialogs;
            _organizationViewModel = organizationViewModel;
            _multipleLoginViewModel = multipleLoginViewModel;
            _authenticationMethodsViewModels = authenticationMethodsViewModels;
            _mfaViewModels = mfaViewModels;
        }
        
        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.Login;

        public bool CanGoBack
        {
            get => _canGoBack;
            private set => Set(ref _canGoBack, value);
        }

        public override void ActivateItem(B2BScreen item)
        {
            base.ActivateItem(item);
            _historyScreens.Push(ActiveItem);

            // Going back needs a previous screen, and an MFA screen can also forbid it. Example:
            // organization then a single method gives a count of two, so true.
            CanGoBack = _historyScreens.Count > 1
                     && (!(item is B2BMfaScreen mfaScreen)
                     || mfaScreen.CanGoBack);
        }
        
        public Task Handle(GoBackCmd e) => SyncTask.Run(() =>
        {
            // Pops the current screen, then the previous one, which ActivateItem pushes again.
            // Example: [organization, chooser, single] becomes [organization, chooser] with the
            // chooser active. Needs at least two entries, or Stack.Pop throws.
            _historyScreens.Pop();
            ActivateItem(_historyScreens.Pop());
        });

        public Task Handle(AuthenticationMethodsLoadedEvent e) =>
            SyncTask.Run(() =>
            {
                // Every method screen gets the organization before the screen to show is chosen.
                ApplyAuthenticationMethodsConfigs(e);
                ActivateItem(GetViewForAuthenticationMethods(e));
            });

    public Task Handle(GoToSingleAuthMethodAndStartCmd e) => SyncTask.Run(() =>
        {
            // Single throws if no screen, or more than one, has this type.
            var viewModel = _authenticationMethodsViewModels.Single(a => a.AuthenticationType == e.AuthenticationMethodType);
            ActivateItem(viewModel);
            viewModel.AutoStartFromLoginMethodSelect();
        });

        public Task Handle(GoToMfaScreenCmd e) => SyncTask.Run(() =>
        {
            var viewModel = _mfaViewModels.Single(vm => vm.MfaScreenType == e.MfaScreenType);
            // An inactive window is not showing, so the screen is kept for OnActivate, which
            // activates it in place of the organization screen.
            if (IsActive)
            {
                ActivateItem(viewModel);
            }
            else
            {
                _startingViewModel = viewModel;
                _dialogs.Show(this);
            }
        });

        public async Task Handle(MustEnterMfaCmd e)
        {
            // TOTP takes priority over SMS; if neither is supported, nothing is published.
            if (e.SupportedMfaList.Any(sm => sm.Method == Domain.Api.Models.MfaType.Totp))
            {
                await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.LoginApp));
                return;
            }
            if (e.SupportedMfaList.Any(sm => sm.Method == Domain.Api.Models.MfaType.Sms))
            {
                await Events.Publish(new GoToMfaLoginSmsCmd());
            }
        }

        public Task Handle(MustSetupMfaCmd e) => 
            Events.Publish(new GoToMfaSetupChooseMethodCmd());

        public async Task Handle(GoToSelectedLoginFromMfaCmd e)
        {
            // After a login, leaving MFA closes the window without the quit confirmation and logs
            // the user out.
            if (_isUserLoggedIn)
            {
                ForceClose();
                await _user.Logout();
            }
            else
            {
                B2BScreen viewToShow;
                // Discards MFA screens until a login screen turns up, which ActivateItem pushes
                // again. Example: [organization, single, MFA] activates the single screen. Throws
                // if the stack empties first.
                do
                {
                    viewToShow = _historyScreens.Pop();
                } while (viewToShow is B2BMfaScreen);

                ActivateItem(viewToShow);
            }

            // The timeout message appears in either branch.
            if (e.IsMfaTimeout)
            {
                _dialogs.ShowError(() => Texts.ErrorMfaTimeout);
            }
        }

        public Task Handle(UserLoggedInEvent e) => SyncTask.Run(() => { _isUserLoggedIn = true; });

        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() => { _isUserLoggedIn = false; });

        public Task<ExpandoObject> GetInitialWindowSettings() => Task.FromResult<ExpandoObject>(null);

        public void ForceClose()
        {
            // The flag is set only around this TryClose so CanClose approves without the
            // confirmation dialog.
            _isForceClosing = true;
            TryClose();
            _isForceClosing = false;
        }

        public override void CanClose(Action<bool> callback)
        {
            if (_isForceClosing)
            {
                callback(true);
                return;
            }

            Log.UiAction(UiIntent.Close, "Close");
            base.CanClose(canClose =>
            {
                // Before login, closing this window means quitting, so the close is vetoed and a
                // confirmation dialog offers to shut the application down.
                if (canClose && !_isUserLoggedIn)
                {
                    _dialogs.Show(new GeneralDialogViewModel(
                            title: () => Texts.ConfirmCloseApp,
                            description: () => Texts.ConfirmCloseAppDescription,
                            primaryButtonText: () => Texts.ButtonYes,
                            secondaryButtonText: () => Texts.ButtonCancel,
                            primaryButtonAction: () => SyncTask.Run(() => _shutdown.Shutdown("Login window close"))));
                    callback(false);
                    return;
                }

                callback(canClose);
            });
        }

        protected override void OnActivate()
        {
            // Each activation starts with a fresh history and an empty organization ID.
            _historyScreens.Clear();
            _organizationViewModel.OrganizationId = string.Empty;
            ActivateItem(_startingViewModel ?? _organizationViewModel);
            _startingViewModel = null;
            base.OnActivate();
        }

        private void ApplyAuthenticationMethodsConfigs(AuthenticationMethodsLoadedEvent eventArgs)
        {
            _multipleLoginViewModel.SetConfig(eventArgs.OrganizationId, eventArgs.AuthenticationMethods);
            _authenticationMethodsViewModels.Apply(vm => vm.SetConfig(eventArgs.OrganizationId));
        }

        private B2BScreen GetViewForAuthenticationMethods(AuthenticationMethodsLoadedEvent eventArgs)
        {
            // Zero or one method opens that method's screen directly. With zero, Single throws,
            // but OrganizationViewModel publishes this event only for a non-empty list.
            return eventArgs.AuthenticationMethods.Count() <= 1
                    ? _authenticationMethodsViewModels.Single(a => a.AuthenticationType == eventArgs.AuthenticationMethods.Single())
                    : _multipleLoginViewModel;
        }
    }
}
