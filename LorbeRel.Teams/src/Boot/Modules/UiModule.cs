/*
 * Registers the desktop UI layer with Autofac: timers, UI-thread and clock helpers, the logging
 * and shutdown decorators, handler classes, localization, the Browser component, the shell, and
 * the Caliburn.Micro view models for the login, MFA, tray and settings screens. Most registrations
 * are SingleInstance. View models go through RegisterViewModel, which exposes each one under a
 * shared base type when it derives from one of three screen families. Consumers of that base type
 * can then take the whole family as a collection.
 */
using System;
using Autofac;
using Caliburn.Micro;
using LorbeRel.Teams.Authentication;
using LorbeRel.Teams.Authentication.LoginMethods.Azure;
using LorbeRel.Teams.Authentication.LoginMethods.Google;
using LorbeRel.Teams.Authentication.LoginMethods.Multiple;
using LorbeRel.Teams.Authentication.LoginMethods.Okta;
using LorbeRel.Teams.Authentication.LoginMethods.Password;
using LorbeRel.Teams.Authentication.Organization;
using LorbeRel.Teams.Browser;
using LorbeRel.Teams.Dialogs;
using LorbeRel.Teams.Dialogs.EventsHandlers;
using LorbeRel.Teams.Domain.Log;
using ILog = LorbeRel.Teams.Domain.Log.ILog;
using LorbeRel.Teams.Domain.Shutdown;
using LorbeRel.Teams.General;
using LorbeRel.Teams.Localization;
using LorbeRel.Teams.Main;
using LorbeRel.Teams.Mfa;
using LorbeRel.Teams.Mfa.Enable;
using LorbeRel.Teams.Mfa.Login;
using LorbeRel.Teams.Settings;
using LorbeRel.Teams.Shell;
using static LorbeRel.Teams.ShareData.ShareData;
using LorbeRel.Teams.Shutdown;
using LorbeRel.Teams.Timer;
using LorbeRel.Teams.TrayIcon;

namespace LorbeRel.Teams.Boot.Modules
{
    internal class UiModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Without SingleInstance, these four use Autofac's default lifetime, so every
            // component that depends on one of them gets its own new instance.
            builder.RegisterType<UiTimer>().AsImplementedInterfaces();
            builder.RegisterType<UiPeriodicTimer>().AsImplementedInterfaces();
            builder.RegisterType<UiThread>().AsImplementedInterfaces();
            builder.RegisterType<CurrentDateTime>().AsImplementedInterfaces();
            builder.RegisterType<VpnConnectionsNotifier>().AsImplementedInterfaces().SingleInstance();
            // Every ILog the container hands out, whichever module registered it, is wrapped in a
            // BreadcrumbsLog that is given the original ILog.
            builder.RegisterDecorator<BreadcrumbsLog, ILog>();
            builder.RegisterType<BugSnagIsShareDataEnabledChangedHandler>().AsImplementedInterfaces()
                   .SingleInstance();
            builder.RegisterType<Culture>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RegionAndLanguageHelper>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Dialogs.Dialogs>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ServiceNotRunningHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MfaLoginAfterFirstSetupHandler>().AsImplementedInterfaces()
                   .SingleInstance();
            builder.RegisterType<RepositoryInaccessibleHandler>().AsImplementedInterfaces()
                   .SingleInstance();
            // The TimeSpan constructor parameter receives seven hours here, separate from the
            // three hours passed to Updates in the domain module.
            builder.RegisterType<NewUpdateAvailableHandler>().AsImplementedInterfaces().WithParameter(
                       new TypedParameter(typeof(TimeSpan), TimeSpan.FromHours(7)))
                   .SingleInstance();
            // Both Uri values are built while Load runs, so a value that is not an absolute URI
            // throws UriFormatException during container setup, not at first use. NamedParameter
            // binds by constructor parameter name, so renaming baseUrl or helpUrl leaves these
            // values unmatched.
            builder.RegisterType<Browser.Browser>().AsImplementedInterfaces()
                   .WithParameter(new NamedParameter("baseUrl",
                           new Uri(InfrastructureModule.WebUrl, UriKind.Absolute)))
                   .WithParameter(new NamedParameter("helpUrl",
                           new Uri(InfrastructureModule.GetHelpUrl, UriKind.Absolute)))
                   .SingleInstance();
            builder.RegisterType<KillSwitchFailedHandler>().AsImplementedInterfaces()
                   .SingleInstance();
            builder.RegisterDecorator<SafeShutdown, IShutdown>();

            // Shell
            builder.RegisterType<Shell.Shell>().AsImplementedInterfaces().AsSelf().SingleInstance();

            // ViewModels
            RegisterViewModel<MainViewModel>(builder);
            RegisterViewModel<MultipleLoginViewModel>(builder);
            RegisterViewModel<OrganizationViewModel>(builder);
            RegisterViewModel<GoogleLoginViewModel>(builder);
            RegisterViewModel<AzureLoginViewModel>(builder);
            RegisterViewModel<OktaLoginViewModel>(builder);
            RegisterViewModel<PasswordLoginControlViewModel>(builder);
            RegisterViewModel<LoginWindowViewModel>(builder);
            RegisterViewModel<TrayIconViewModel>(builder);
            RegisterViewModel<SettingsWindowViewModel>(builder);
            RegisterViewModel<GeneralSettingsViewModel>(builder);
            RegisterViewModel<AutoConnectSettingsViewModel>(builder);
            RegisterViewModel<VpnProtocolSettingsViewModel>(builder);
            RegisterViewModel<AccountSettingsViewModel>(builder);
            RegisterViewModel<ChooseMfaToEnableViewModel>(builder);
            RegisterViewModel<EnableMfaAppIntroViewModel>(builder);
            RegisterViewModel<EnableMfaSmsPhoneNumberViewModel>(builder);
            RegisterViewModel<EnableMfaAppScanCodeViewModel>(builder);
            RegisterViewModel<EnableMfaAppVerifyViewModel>(builder);
            RegisterViewModel<EnableMfaSmsVerifyViewModel>(builder);
            RegisterViewModel<EnableMfaRecoveryCodesViewModel>(builder);
            RegisterViewModel<LoginMfaAppViewModel>(builder);
            RegisterViewModel<LoginMfaSmsViewModel>(builder);
            RegisterViewModel<LoginMfaRecoveryCodeViewModel>(builder);
        }

        /// <summary>
        /// Registers T as a singleton and picks its exposed services from the first base class that
        /// matches. A family member is exposed as that base type and its interfaces, but not as its
        /// own type. Any other view model is also exposed as itself.
        /// </summary>
        private static void RegisterViewModel<T>(ContainerBuilder builder) where T : Screen
        {
            var viewModelConfiguration = builder.RegisterType<T>();

            // IsSubclassOf is strict and checks base classes only, so passing a family base type
            // itself falls through to the final branch.
            if (typeof(T).IsSubclassOf(typeof(B2BSingleAuthenticationTypeScreen)))
            {
                // Several view models share this service. Injecting
                // IEnumerable<B2BSingleAuthenticationTypeScreen> yields all of them, while a
                // single resolve returns the last one registered.
                viewModelConfiguration.AsImplementedInterfaces().As<B2BSingleAuthenticationTypeScreen>().SingleInstance();
                return;
            }

            if (typeof(T).IsSubclassOf(typeof(B2BMfaScreen)))
            {
                viewModelConfiguration.AsImplementedInterfaces().As<B2BMfaScreen>().SingleInstance();
                return;
            }

            if (typeof(T).IsSubclassOf(typeof(SettingsScreen)))
            {
                viewModelConfiguration.AsImplementedInterfaces().As<SettingsScreen>().SingleInstance();
                return;
            }

            viewModelConfiguration.AsImplementedInterfaces().AsSelf().SingleInstance();
        }
    }
}
