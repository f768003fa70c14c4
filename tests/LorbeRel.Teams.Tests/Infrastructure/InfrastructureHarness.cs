using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using LorbeRel.Teams.Boot.Modules;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Infrastructure.Api;
using LorbeRel.Teams.Infrastructure.Api.Extensions;
using LorbeRel.Teams.Infrastructure.Api.Handlers;
using LorbeRel.Teams.Infrastructure.Api.Models;
using LorbeRel.Teams.Infrastructure.ApiNotify;
using LorbeRel.Teams.Infrastructure.Repository;
using LorbeRel.Teams.Infrastructure.Updates;
using LorbeRel.Teams.Tests.Domain;

namespace LorbeRel.Teams.Tests.Infrastructure
{
    /// <summary>
    /// LorbeRel.Teams.Infrastructure's classes registered as 006's InfrastructureModule registers them (that module reads
    /// WPF's SystemParameters and 006's StageMapper, so it cannot be linked here), with the
    /// domain of DomainModule, the B2B API served by <see cref="ApiServer"/> on 127.0.0.1 and the
    /// settings in a temporary LiteDB file.
    /// </summary>
    internal sealed class InfrastructureHarness : IDisposable
    {
        public readonly string UpdateChannel = "test-" + Guid.NewGuid().ToString("N");
        public readonly ApiServer Server = new ApiServer();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "lorberel-tests-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;
        private readonly List<object> _published = new List<object>();

        public InfrastructureHarness()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<DomainModule>();
            builder.RegisterModule<EventAggregationAutoSubscriptionModule>();
            builder.RegisterType<EventAggregator>().As<IEvents>().SingleInstance();
            builder.RegisterInstance(new FakeLog()).As<ILog>();
            builder.Register(_ => new FakeTimer()).As<ITimer>();

            // From here on as InfrastructureModule.Load, with the hosts pointed at the test server.
            builder.RegisterType<LiteDbRepository>().WithParameter(new TypedParameter(typeof(string), Path.Combine(Folder, "settings")))
                .AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Configuration>()
                .WithParameter(new PositionalParameter(0, ""))
                .WithParameter(new PositionalParameter(1, Server.Url))
                .WithParameter(new PositionalParameter(2, Server.Url))
                .SingleInstance();
            builder.RegisterType<TokensStorageExtension>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<TokensRefreshExtension<TokensWith2Fa>>()
                .WithParameter(new TypedParameter(typeof(Configuration), new Configuration("", "", Server.Url, null, 100)))
                .SingleInstance();
            builder.RegisterType<B2BExceptionMapExtension>().As<ExceptionMapExtension>().SingleInstance();
            builder.RegisterType<MfaSetupTokenStorage>().SingleInstance();
            builder.RegisterType<B2BHandlersFactory>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<B2BHandlersFactory>().WithParameter(new TypedParameter(typeof(bool), true))
                .Named<ICustomHandlersFactory>("ForAuthentication").SingleInstance();
            builder.RegisterType<B2BAuthenticationApi>()
                .WithParameter((pi, cc) => pi.ParameterType == typeof(ICustomHandlersFactory), (pi, cc) => cc.ResolveNamed<ICustomHandlersFactory>("ForAuthentication"))
                .AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<B2BGatewaysApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<B2BUserApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<B2BIpApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<B2BConnectionsApi>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Uid>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MqttNotificationsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<HttpClient>();
            builder.RegisterType<FlareNetUpdater>()
                .WithParameter(new PositionalParameter(0, Server.Url + "/win/latest/update.xml"))
                .WithParameter(new PositionalParameter(3, UpdateChannel))
                .AsImplementedInterfaces().SingleInstance();
            _container = builder.Build();

            Get<IEvents>().Subscribe(new DomainHarness.Recorder(_published));
        }

        public T Get<T>() => _container.Resolve<T>();

        public List<T> Published<T>()
        {
            lock (_published) return _published.OfType<T>().ToList();
        }

        /// <summary>
        /// The app's start for what these tests use: the sign-in API listens for the device id,
        /// which Uid publishes on Init.
        /// </summary>
        public async Task Start()
        {
            Get<Teams.Domain.Api.IB2BAuthenticationApi>();
            // Uid is the last IInitAsync registered, so the one resolved.
            await Get<IInitAsync>().Init();
        }

        public void Dispose()
        {
            _container.Dispose();
            Server.Dispose();
            foreach (var folder in new[] { Folder, Path.Combine(Path.GetTempPath(), "FlareNet", UpdateChannel) })
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
