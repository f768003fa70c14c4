using System;
using System.Collections.Generic;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using DalnoTro.Utils;
using LorbeRel.Teams.Boot.Modules;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Shell;
using LorbeRel.Teams.TrayIcon;
using ILog = LorbeRel.Teams.Domain.Log.ILog;

namespace LorbeRel.Teams.Boot
{
    /// <summary>
    /// Declared in App.xaml's resources. The container is built on Startup, which only the single
    /// running instance gets; view models are resolved from it.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private IContainer _container;

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override object GetInstance(Type service, string key)
        {
            return string.IsNullOrEmpty(key) ? _container.Resolve(service) : _container.ResolveNamed(key, service);
        }

        /// <summary>
        /// Every listener is created, and so subscribed, before anything is published; the session
        /// stored last is restored at the end, so Shell opens the login or the main window.
        /// </summary>
        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<LogWireModule>();
            builder.RegisterModule<EventAggregationAutoSubscriptionModule>();
            builder.RegisterModule<DomainModule>();
            builder.RegisterModule<InfrastructureModule>();
            builder.RegisterModule<UiModule>();
            builder.RegisterType<Domain.Events.EventAggregator>().As<IEvents>().SingleInstance();
            builder.RegisterType<WindowManager>().As<IWindowManager>().SingleInstance();
            _container = builder.Build();

            _container.Resolve<IEnumerable<IListen>>();
            foreach (var initAsync in _container.Resolve<IEnumerable<IInitAsync>>())
            {
                await initAsync.Init();
            }

            var log = _container.Resolve<ILog>();
            log.Init(nameof(AppBootstrapper));
            log.UiAction(new AppLaunched(EntryAssemblyInfo.Version.ToString()));

            ViewModelBinder.Bind(_container.Resolve<TrayIconViewModel>(), new TrayIconView(), null);

            var events = _container.Resolve<IEvents>();
            AppSingleInstance.BringToFront += (s, args) => events.PublishAndForget(new ShowAppCmd());

            await _container.Resolve<IUser>().TryLoginFromStorage();
        }
    }
}
