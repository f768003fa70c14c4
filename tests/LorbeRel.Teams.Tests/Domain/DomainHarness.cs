using System;
using System.Collections;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using DalnoTro.Utils;
using LorbeRel.Teams.Boot.Modules;
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.ApiNotify;
using LorbeRel.Teams.Domain.Encryption;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.IpInsights;
using LorbeRel.Teams.Domain.KillSwitch;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.ThreatBlock;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.Updates;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.Vpn.Models;
using Xunit;

namespace LorbeRel.Teams.Tests.Domain
{
    /// <summary>
    /// The domain as LorbeRel.Teams's DomainModule registers it and the auto-subscription module subscribes
    /// it, with in-memory stand-ins for the infrastructure (API, repository, VPN adapters, timers).
    /// Every listener is created up front, as the app's start does.
    /// </summary>
    internal sealed class DomainHarness : IDisposable
    {
        public static readonly GeoCoordinate Prague = new GeoCoordinate(50.08, 14.44);
        public static readonly Gateway Berlin = Gw(1, "Berlin", GatewayType.Private,
            Srv("10.0.1.1", VpnTechnology.IkeV2, 52.52, 13.40), Srv("10.0.1.2", VpnTechnology.OpenUdp, 52.52, 13.40), Srv("10.0.1.3", VpnTechnology.OpenTcp, 52.52, 13.40));
        public static readonly Gateway Sydney = Gw(2, "Sydney", GatewayType.Shared, Srv("10.0.2.1", VpnTechnology.OpenUdp, -33.87, 151.21));
        public static readonly Gateway Vienna = Gw(3, "Vienna", GatewayType.Shared, Srv("10.0.3.1", VpnTechnology.IkeV2, 48.21, 16.37));

        private readonly IContainer _container;
        private readonly List<object> _published = new List<object>();
        private readonly List<string> _log = new List<string>();
        public readonly MemoryRepository Repository;
        public readonly FakeApi Api;
        public readonly FakeSystem System;
        public readonly FakeVpnAdapter IkeV2;
        public readonly FakeVpnAdapter OpenVpn;
        public readonly List<FakeTimer> Timers = new List<FakeTimer>();
        public readonly HashSet<string> Unreachable = new HashSet<string>();

        public DomainHarness(MemoryRepository repository = null)
        {
            Repository = repository ?? new MemoryRepository();
            Api = new FakeApi(this);
            System = new FakeSystem(this);
            IkeV2 = new FakeVpnAdapter(this, VpnTechnology.IkeV2);
            OpenVpn = new FakeVpnAdapter(this, VpnTechnology.OpenUdp, VpnTechnology.OpenTcp);

            var builder = new ContainerBuilder();
            builder.RegisterModule<DomainModule>();
            builder.RegisterModule<EventAggregationAutoSubscriptionModule>();
            builder.RegisterType<EventAggregator>().As<IEvents>().SingleInstance();
            // Registered by LorbeRel.Teams's InfrastructureModule, which needs WPF.
            builder.RegisterType<Uid>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterInstance(Repository).As<IRepository>();
            builder.RegisterInstance(Api).AsImplementedInterfaces();
            builder.RegisterInstance(System).AsImplementedInterfaces();
            builder.RegisterInstance(IkeV2).As<IVpnServiceAdapter>();
            builder.RegisterInstance(OpenVpn).As<IVpnServiceAdapter>();
            builder.RegisterInstance(new FakeLog()).As<ILog>();
            builder.Register(_ => NewTimer()).As<ITimer>();
            _container = builder.Build();

            Get<IEvents>().Subscribe(new Recorder(_published));
            foreach (var registration in _container.ComponentRegistry.Registrations.Where(r => typeof(IListen).IsAssignableFrom(r.Activator.LimitType)))
            {
                _container.Resolve(typeof(IEnumerable<>).MakeGenericType(registration.Services.OfType<TypedService>().First().ServiceType));
            }
        }

        public T Get<T>() => _container.Resolve<T>();

        public Task Publish(object message) => Get<IEvents>().Publish(message);

        public List<T> Published<T>()
        {
            lock (_published) return _published.OfType<T>().ToList();
        }

        public void Record(string line)
        {
            lock (_log) _log.Add(line);
        }

        public List<string> Log()
        {
            lock (_log) return _log.ToList();
        }

        public FakeTimer TimerOf<T>() => Timers.Single(t => t.Owner is T);

        /// <summary>
        /// Fires, once, every timer due within the given time.
        /// </summary>
        public void RunTimers(TimeSpan upTo)
        {
            foreach (var timer in Timers.ToList()) timer.RunIfDue(upTo);
        }

        /// <summary>
        /// A password sign-in of a user whose gateway list is cached from an earlier session.
        /// </summary>
        public async Task SignIn()
        {
            await CacheGateways();
            await Get<IUser>().Login("org", Api.UserId + "@org.example", new SecureString());
        }

        /// <summary>
        /// With a cached list the gateways come at sign-in, not after Gateways' 5 s first-load delay.
        /// </summary>
        public Task CacheGateways() =>
            Repository.UpdateSingle(Api.UserId, new Expiring<List<Gateway>> { Data = Api.Gateways, ExpiresAt = DateTime.UtcNow.AddHours(1) }.ToOption());

        /// <summary>
        /// The app started again on the same storage, restoring the session.
        /// </summary>
        public async Task<DomainHarness> Relaunch()
        {
            var relaunched = new DomainHarness(Repository);
            await relaunched.Get<IUser>().TryLoginFromStorage();
            return relaunched;
        }

        public Task Connect(Gateway gateway) => Get<IVpn>().Connect(gateway);

        public Task UntilConnected() => Until(() => Published<VpnStateChangedEvent>().LastOrDefault()?.State == VpnState.Connected);

        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++) await Task.Delay(10);
            Assert.True(condition());
        }

        public void Dispose() => _container.Dispose();

        public static MustEnterMfaException MustEnterMfa() =>
            new MustEnterMfaException("mfa-token", 401, 4010, "enter code", new Dictionary<string, string>(), (m, e) => { });

        public static Gateway Gw(int id, string name, GatewayType type, params Server[] servers) =>
            new Gateway { Id = id, Identifier = name.ToLowerInvariant(), Name = name, Type = type, Servers = servers };

        public static Server Srv(string ip, VpnTechnology technology, double latitude, double longitude) =>
            new Server { Ip = IPAddress.Parse(ip), Technology = technology, GeoCoordinate = new GeoCoordinate(latitude, longitude) };

        private FakeTimer NewTimer()
        {
            var timer = new FakeTimer();
            lock (Timers) Timers.Add(timer);
            return timer;
        }

        internal sealed class Recorder : IListen<object>
        {
            private readonly List<object> _published;
            public Recorder(List<object> published) => _published = published;

            public Task Handle(object e)
            {
                lock (_published) _published.Add(e);
                return Task.CompletedTask;
            }
        }
    }

    internal sealed class MemoryRepository : IRepository
    {
        private readonly Dictionary<(Type, string), object> _items = new Dictionary<(Type, string), object>();

        public Task<bool> UpdateSingle<T>(string id, Option<T> newValue) where T : class
        {
            lock (_items)
            {
                if (newValue.HasValue) _items[(typeof(T), id)] = newValue.Value;
                else _items.Remove((typeof(T), id));
            }
            return Task.FromResult(true);
        }

        public Task<Option<T>> Get<T>(string id) where T : class
        {
            lock (_items) return Task.FromResult(_items.TryGetValue((typeof(T), id), out var item) ? Option<T>.Some(Copy((T) item)) : Option<T>.None);
        }

        /// <summary>
        /// Hands out copies, as a database does: changing what was read leaves the stored value as
        /// it was.
        /// </summary>
        private static T Copy<T>(T item)
        {
            if (item is IEnumerable) return (T) Activator.CreateInstance(typeof(T), item);

            var copy = (T) typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, null);
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && p.PropertyType.IsGenericType && typeof(IList).IsAssignableFrom(p.PropertyType)))
            {
                var list = property.GetValue(item);
                if (list != null) property.SetValue(copy, Activator.CreateInstance(property.PropertyType, list));
            }
            return copy;
        }
    }

    /// <summary>
    /// One-shot timer fired by the test. Owner is the object whose method was scheduled; a big
    /// delay is due at TimeSpan.MaxValue.
    /// </summary>
    internal sealed class FakeTimer : ITimer
    {
        public TimeSpan Due;
        public Action Pending;
        public object Owner;

        public void ScheduleOnce(TimeSpan interval, Action task)
        {
            Due = interval;
            Pending = task;
            Owner = task.Target;
        }

        public void ScheduleWithBigDelay(Action task) => ScheduleOnce(TimeSpan.MaxValue, task);

        public void Stop() => Pending = null;

        public void RunIfDue(TimeSpan upTo)
        {
            var task = Pending;
            if (task == null || Due > upTo) return;
            Pending = null;
            task();
        }
    }

    /// <summary>
    /// The B2B web API: fixed answers the test can change, calls recorded in the harness log.
    /// Signing in stores tokens and signing out deletes them and publishes TokensDeletedEvent, as
    /// LorbeRel.Teams.Infrastructure's token storage does.
    /// </summary>
    internal sealed class FakeApi : IB2BAuthenticationApi, IB2BUserApi, IB2BGatewaysApi, IB2BIpApi
    {
        private readonly DomainHarness _h;
        public string UserId = "u1";
        public Exception LoginError;
        public Exception Failure;
        public readonly Queue<bool> OAuthVerified = new Queue<bool>();
        public List<AuthenticationMethodType> Methods = new List<AuthenticationMethodType>();
        public List<MfaConfigurationItem> Mfa = new List<MfaConfigurationItem>();
        public List<Gateway> Gateways = new List<Gateway> { DomainHarness.Berlin, DomainHarness.Sydney, DomainHarness.Vienna };
        public UserRemoteSettings RemoteSettings = new UserRemoteSettings();
        public DnsServers ThreatBlockDns = new DnsServers { PrimaryDns = IPAddress.Parse("10.9.9.9") };
        public IpInsight IpInsight = new IpInsight { Ip = "198.51.100.7", Coordinates = DomainHarness.Prague };
        public DateTime? ExpiresAt = DateTime.UtcNow.AddHours(1);

        public FakeApi(DomainHarness h) => _h = h;

        public Task Login(string organizationId, string email, SecureString password, CancellationToken cancellationToken = default)
        {
            _h.Record($"login {organizationId} {email}");
            return LoginError != null ? Task.FromException(LoginError) : StoreTokens();
        }

        public Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken cancellationToken = default)
        {
            _h.Record($"login mfa {verificationCode} {mfaType}");
            return StoreTokens();
        }

        public async Task SignOut()
        {
            _h.Record("sign out");
            await _h.Get<ICurrentUserStateRepository>().DeleteSingle<B2BTokens>();
            await _h.Publish(new TokensDeletedEvent());
        }

        public Task<OAuthInfo> GetOAuthInfo(string organizationId, AuthenticationProvider authenticationProvider, CancellationToken cancellationToken = default) =>
            Task.FromResult(new OAuthInfo { AuthCode = "auth-code", RedirectUrl = $"https://login.example.org/{authenticationProvider}" });

        public async Task<bool> LoginWithOAuth(string authCode, CancellationToken cancellationToken = default)
        {
            _h.Record($"poll {authCode}");
            var verified = OAuthVerified.Dequeue();
            if (verified) await StoreTokens();
            return verified;
        }

        public Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default) =>
            Task.FromResult<IEnumerable<AuthenticationMethodType>>(Methods);

        Task<List<MfaConfigurationItem>> IB2BAuthenticationApi.GetMfaConfiguration(string mfaToken, CancellationToken cancellationToken)
        {
            _h.Record($"mfa configuration {mfaToken}");
            return Task.FromResult(Mfa);
        }

        public Task SendMfaSms(CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<UserInfo> GetCurrentUser(CancellationToken cancellationToken = default)
        {
            _h.Record("current user");
            return Task.FromResult(new UserInfo { Identifier = UserId, Email = UserId + "@org.example" });
        }

        public Task<ServiceCredentials> GetServicesCredentials(CancellationToken cancellationToken = default) =>
            Task.FromResult(new ServiceCredentials { Username = new B2BSecureString(), Password = new B2BSecureString() });

        public Task<NotificationTokens> GetNotificationTokens(string appUserUid) =>
            Task.FromResult(new NotificationTokens { Endpoint = new Uri("mqtts://127.0.0.1:8883"), Username = appUserUid });

        public Task<Expiring<UserRemoteSettings>> GetUserRemoteSettings(CancellationToken cancellationToken = default) => Expiring(RemoteSettings);

        public Task<Expiring<List<UserService>>> GetUserServices(CancellationToken cancellationToken = default) =>
            Expiring(new List<UserService> { new UserService { ServiceIdentifier = "VPN", ExpiresAt = DateTime.UtcNow.AddDays(30) } });

        public Task<string> GetTotpSecret(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        Task<Expiring<List<MfaConfigurationItem>>> IB2BUserApi.GetMfaConfiguration(CancellationToken cancellationToken) => Expiring(Mfa);
        public Task DisableMfaMethod(MfaType mfaType, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<Expiring<List<Gateway>>> Get(CancellationToken cancellationToken = default)
        {
            _h.Record("gateways");
            return Expiring(Gateways);
        }

        public Task<Expiring<List<Gateway>>> Get(GeoCoordinate geoCoordinate, CancellationToken cancellationToken = default)
        {
            _h.Record($"gateways near {geoCoordinate.Latitude}");
            return Expiring(Gateways);
        }

        public Task<IpInsight> GetIpInsight(CancellationToken cancellationToken = default)
        {
            _h.Record("ip insight");
            return Task.FromResult(IpInsight);
        }

        public Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default) =>
            Expiring(new ThreatBlockConfiguration { DnsServers = ThreatBlockDns });

        private Task StoreTokens() => _h.Get<ICurrentUserStateRepository>().UpdateSingle(new B2BTokens().ToOption());

        private Task<Expiring<T>> Expiring<T>(T data) where T : new() =>
            Failure != null ? Task.FromException<Expiring<T>>(Failure) : Task.FromResult(new Expiring<T> { Data = data, ExpiresAt = ExpiresAt });
    }

    /// <summary>
    /// A protocol adapter of the VPN service: connects at once, or reports Disconnected for a
    /// host in the harness's Unreachable set.
    /// </summary>
    internal sealed class FakeVpnAdapter : IVpnServiceAdapter
    {
        private readonly DomainHarness _h;
        private readonly VpnTechnology[] _technologies;
        public VpnStateGatewayInfo Connected;
        public DnsServers LastDnsServers;
        public readonly List<VpnStateGatewayInfo> Attempts = new List<VpnStateGatewayInfo>();
        private bool _byAnotherOsUser;

        public FakeVpnAdapter(DomainHarness h, params VpnTechnology[] technologies)
        {
            _h = h;
            _technologies = technologies;
        }

        public event EventHandler<VpnStateEventArgs> OnStateChanged;
        public event EventHandler<VpnErrorEventArgs> OnErrorOccured;

        public bool CanConnect(VpnTechnology vpnProtocol) => _technologies.Contains(vpnProtocol);

        public Task Connect(VpnStateGatewayInfo vpnStateGatewayInfo, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            LastDnsServers = dnsServers;
            Attempts.Add(vpnStateGatewayInfo);
            _h.Record($"connect {vpnStateGatewayInfo.VpnProtocol} {vpnStateGatewayInfo.HostName}");
            var isUp = !_h.Unreachable.Contains(vpnStateGatewayInfo.HostName.Value);
            Connected = isUp ? vpnStateGatewayInfo : null;
            OnStateChanged?.Invoke(this, new VpnStateEventArgs(isUp ? VpnState.Connected : VpnState.Disconnected, true, vpnStateGatewayInfo));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Also how a dropped tunnel looks: Disconnected for the connection that was up.
        /// </summary>
        public Task Disconnect()
        {
            var connected = Connected;
            Connected = null;
            if (connected != null)
            {
                _h.Record($"disconnect {connected.HostName}");
                OnStateChanged?.Invoke(this, new VpnStateEventArgs(VpnState.Disconnected, true, connected));
            }
            return Task.CompletedTask;
        }

        public Task ClearFootprint()
        {
            _h.Record("clear footprint");
            return Task.CompletedTask;
        }

        public Task<VpnStateEventArgs> GetCurrentState() =>
            Task.FromResult(new VpnStateEventArgs(Connected != null ? VpnState.Connected : VpnState.Disconnected, !_byAnotherOsUser, Connected));

        /// <summary>
        /// A connection that another Windows user of the machine started through the service.
        /// </summary>
        public void ConnectedByAnotherOsUser(VpnStateGatewayInfo info)
        {
            (Connected, _byAnotherOsUser) = (info, true);
            OnStateChanged?.Invoke(this, new VpnStateEventArgs(VpnState.Connected, false, info));
        }

        public void RaiseError(VpnError error) => OnErrorOccured?.Invoke(this, new VpnErrorEventArgs(error, null, "error", true, Connected));
    }

    /// <summary>
    /// Kill switch service, updater, push-notification listener and network change source.
    /// </summary>
    internal sealed class FakeSystem : IKillSwitchService, IUpdater, IApiNotificationsService, INetworkChangeHandler, IPeriodicTimer
    {
        private readonly DomainHarness _h;
        public Option<UpdateInfo> AvailableUpdate;
        public TimeSpan CheckInterval;
        public Action PeriodicCheck;

        public FakeSystem(DomainHarness h) => _h = h;

        public event NetworkAddressChangedEventHandler NetworkAddressChanged;
        public event EventHandler<EventArgs> Disconnected;

        public Task BlockNonVpnTraffic() => Record("kill switch on");
        public Task StopBlockingTraffic() => Record("kill switch off");
        public Task<Option<UpdateInfo>> GetUpdate() => Task.FromResult(AvailableUpdate);
        Task IUpdater.Update(Action shutdownAction) => Record("install update");
        public Task StartListening(NotificationTokens notificationTokens, string clientId) => Record($"listen {clientId}");
        public Task Stop() => Task.CompletedTask;
        public void Schedule(TimeSpan interval, Action action) => (CheckInterval, PeriodicCheck) = (interval, action);
        void IPeriodicTimer.Stop() => PeriodicCheck = null;

        public void ChangeNetwork() => NetworkAddressChanged?.Invoke(this, EventArgs.Empty);
        public void DropNotifications() => Disconnected?.Invoke(this, EventArgs.Empty);

        private Task Record(string line)
        {
            _h.Record(line);
            return Task.CompletedTask;
        }
    }

    internal sealed class FakeLog : ILog
    {
        public void Init(string context) { }
        public void Info(string message = null, Exception exception = null) { }
        public void Warn(string message = null, Exception exception = null) { }
        public void Error(string message = null, Exception exception = null) { }
        public void Fatal(string message = null, Exception exception = null) { }
        public void UiAction(UiIntent intent, string details) { }
        public void UiAction(UiIntent intent) { }
        public void UiAction(AnalyticEventBase analyticEvent) { }
        public Task Dispose() => Task.CompletedTask;
    }
}
