/*
 * Tests that build the service's Autofac container, resolve its VPN, kill switch and certificate
 * services from it, and drive them by direct calls. A recording Caller is put into the private
 * callback lists of both event callbacks, so state changes and errors land in its blocking queues.
 * Next waits on those queues with one shared deadline and drops events that don't match. xUnit
 * creates a new instance for each test, so every test gets its own container and Caller, and
 * Dispose tears the container down. Tests that change the environment or the machine root store
 * restore it in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading.Tasks;
using Autofac;
using DalnoTro.IkeV2NetworkSdk;
using DalnoTro.KillSwitchSdk;
using LorbeRel.Teams.ServiceContracts.Exceptions;
using LorbeRel.Teams.ServiceContracts.KillSwitch;
using LorbeRel.Teams.ServiceContracts.Vpn.IkeV2;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using LorbeRel.Teams.ServiceContracts.Vpn.OpenVpn;
using LorbeRel.Teams.VpnService;
using LorbeRel.Teams.VpnService.Boot;
using LorbeRel.Teams.VpnService.Vpn;
using LorbeRel.Teams.VpnService.Vpn.Certificates;
using LorbeRel.Teams.VpnService.Vpn.IkeV2;
using LorbeRel.Teams.VpnService.Vpn.OpenVpn;
using Serilog;
using Xunit;

namespace LorbeRel.Teams.Tests.VpnService
{
    /// <summary>
    /// The service's classes as ServiceModule registers them (only the log goes nowhere), called
    /// directly: under Mono no WCF client reaches them over named pipes. A caller's callback is put
    /// into the events callback's list, where Register puts the channel of a WCF caller.
    /// </summary>
    [Collection("Machine state")]
    public class VpnServiceTests : IDisposable
    {
        /// <summary>
        /// This is the total time Next may wait for one matching event, including time spent on
        /// events it skips, not a limit on each single take.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly IContainer _container;
        /// <summary>
        /// One object implements both callback interfaces, so IKEv2 and OpenVPN events go into the
        /// same two queues.
        /// </summary>
        private readonly Caller _caller = new Caller();
        /// <summary>
        /// The gateway info in a connection config is expected back unchanged in state changes and
        /// errors, where it is compared with Equals.
        /// </summary>
        private readonly VpnStateGatewayInfo _gateway = new VpnStateGatewayInfo { HostName = "localhost", GatewayId = 3, ConnectAttemptId = 1 };
        private readonly VpnStateGatewayInfo _unknownGateway = new VpnStateGatewayInfo { HostName = "gateway.invalid", GatewayId = 4, ConnectAttemptId = 1 };

        /// <summary>
        /// The logger is registered after the module, and Autofac uses the last registration as the
        /// default, so this sink-less logger replaces the module's logger.
        /// </summary>
        public VpnServiceTests()
        {
            EntryProgram.Ensure();
            var builder = new ContainerBuilder();
            builder.RegisterModule<ServiceModule>();
            builder.Register(_ => new LoggerConfiguration().CreateLogger()).SingleInstance();
            _container = builder.Build();
            // This must happen before any Connect call, or early events would go to no caller.
            Register<IIkeV2EventsCallback>(_container.Resolve<IkeV2EventsCallback>());
            Register<IOpenVpnEventsCallback>(_container.Resolve<OpenVpnEventsCallback>());
        }

        public void Dispose() => _container.Dispose();

        [Fact]
        public async Task IkeV2ConnectToAHostFailingTheCertificateCheckReportsTheErrorToTheCaller_ThenDisconnects()
        {
            // Connect returns before the failure is reported, so the error is read from the queue
            // afterwards.
            var service = _container.Resolve<IIkeV2Service>();

            await service.Connect(new ServiceContracts.Vpn.Models.IkeV2VpnConnectionConfig { HostName = "gateway.invalid", Username = "member", Password = "secret", VpnStateGatewayInfo = _unknownGateway }, "alice");

            var error = Next(_caller.Errors);
            // The IKEv2 path reports this failure with no error code, and the reported username is
            // the one passed to Connect.
            Assert.Equal((VpnError.Other, null, _unknownGateway, "alice"), (error.VpnError, error.ErrorCode, error.VpnStateGatewayInfo, error.Username));
            Next(_caller.States, s => s.ConnectionState == VpnConnection.State.Disconnected);
            // The last initiator follows the most recent call, so after this Disconnect it is the
            // disconnecting caller's name rather than the connecting one's.
            await service.Disconnect("bob");
            var (connection, lastInitiator) = await service.GetCurrentConnection();
            Assert.Equal((VpnConnection.State.Disconnected, "bob"), (connection.ConnectionState, lastInitiator));
        }

        [Fact]
        public async Task OpenVpnConnectReachesConnectedThroughTheEngine_DisconnectReachesDisconnected()
        {
            var service = _container.Resolve<IOpenVpnService>();

            await service.Connect(OpenVpnConfig("secret"), "alice");
            // Earlier states, for example intermediate ones, are taken and dropped until a
            // Connected state for this gateway arrives.
            Next(_caller.States, s => s.ConnectionState == VpnConnection.State.Connected && _gateway.Equals(s.VpnStateGatewayInfo));
            var (connection, lastInitiator) = await service.GetCurrentConnection();
            Assert.Equal((VpnConnection.State.Connected, _gateway, "alice"), (connection.ConnectionState, connection.VpnStateGatewayInfo, lastInitiator));

            await service.Disconnect("bob");
            Next(_caller.States, s => s.ConnectionState == VpnConnection.State.Disconnected);
            Assert.Equal(VpnConnection.State.Disconnected, (await service.GetCurrentConnection()).connection.ConnectionState);
        }

        [Fact]
        public async Task StoppingTheServiceEndsTheOpenVpnEngineItStarted()
        {
            var service = _container.Resolve<IOpenVpnService>();
            // Engines running before the connect are noted by process id, so the new engine is
            // whatever is left; Assert.Single fails on zero new engines or on more than one.
            var earlierEngines = Engines().Select(p => p.Id).ToList();
            await service.Connect(OpenVpnConfig("secret"), "alice");
            Next(_caller.States, s => s.ConnectionState == VpnConnection.State.Connected);
            var engine = Assert.Single(Engines(), p => !earlierEngines.Contains(p.Id));

            _container.Resolve<App>().Stop();

            // The engine is given one second to exit after the stop.
            Assert.True(engine.WaitForExit(1000));
            Assert.Equal(VpnConnection.State.Disconnected, (await service.GetCurrentConnection()).connection.ConnectionState);
        }

        [Fact]
        public async Task OpenVpnRefusedCredentialsReachTheCallerAsAuthenticationError()
        {
            // An empty password is expected to be refused, and the refusal must reach the caller
            // as an authentication error that carries the config's gateway.
            await _container.Resolve<IOpenVpnService>().Connect(OpenVpnConfig(""), "alice");

            var error = Next(_caller.Errors);
            Assert.Equal((VpnError.AuthenticationError, _gateway, "alice"), (error.VpnError, error.VpnStateGatewayInfo, error.Username));
        }

        [Fact]
        public async Task KillSwitchBlocksAndStops_AFirewallFailureComesBackAsFault()
        {
            var service = _container.Resolve<IKillSwitchService>();
            var manager = _container.Resolve<KillSwitchManager>();

            await service.BlockNonVpnTraffic();
            Assert.True(manager.IsNonVpnTrafficBlocked());
            await service.StopBlockingTraffic();
            Assert.False(manager.IsNonVpnTrafficBlocked());

            // The variable is process-wide, and the assertions expect the next block to fail with
            // this code. The finally block clears it so later tests see a working firewall.
            Environment.SetEnvironmentVariable("DALNOTRO_FIREWALL_FAIL_CODE", "5");
            try
            {
                // The call throws the typed fault itself, so the Win32 code is read from its
                // Detail with no channel in between.
                var fault = await Assert.ThrowsAsync<FaultException<KillSwitchApiExceptionDetails>>(() => service.BlockNonVpnTraffic());
                Assert.Equal(5, fault.Detail.Win32ErrorCode);
                // A failed block must leave traffic unblocked.
                Assert.False(manager.IsNonVpnTrafficBlocked());
            }
            finally
            {
                Environment.SetEnvironmentVariable("DALNOTRO_FIREWALL_FAIL_CODE", null);
            }
        }

        [Fact]
        public void CertificateStorePutsTheBundledRootIntoTheMachineRoots()
        {
            var root = MachineRoots.BundledRoot();
            // Whether the root was already trusted is recorded first, so the finally block can put
            // the store back in its earlier state either way.
            var wasTrusted = MachineRoots.Contains(root);
            MachineRoots.With(store => store.Remove(root));
            try
            {
                _container.Resolve<ICertificateStore>().EnsureCyberHopsRootCertificate();
                Assert.True(MachineRoots.Contains(root));
            }
            finally
            {
                // The cast gives the conditional one delegate type, and the chosen method (Add or
                // Remove) is then called with the root.
                MachineRoots.With(store => (wasTrusted ? (Action<X509Certificate2>)store.Add : store.Remove)(root));
            }
        }

        private ServiceContracts.Vpn.Models.OpenVpnConnectionConfig OpenVpnConfig(string password) =>
            new ServiceContracts.Vpn.Models.OpenVpnConnectionConfig { HostName = "localhost", Username = "member", Password = password, Protocol = TransportProtocol.Udp, VpnStateGatewayInfo = _gateway };

        /// <summary>
        /// Reflection reaches the private list in the callback; the "as" cast yields _caller itself
        /// because Caller implements both interfaces.
        /// </summary>
        private void Register<T>(VpnEventsCallback<T> events) where T : class =>
            ((List<T>)typeof(VpnEventsCallback<T>).GetField("_callbacks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(events)).Add(_caller as T);

        /// <summary>
        /// Under Mono the engine stand-in runs as mono-sgen, so it is found by its command line.
        /// </summary>
        private static IEnumerable<Process> Engines() =>
            Process.GetProcesses().Where(p => ReadOrEmpty($"/proc/{p.Id}/cmdline").Contains("openvpn-lorberelteams.exe"));

        /// <summary>
        /// A process that exits between listing and reading makes the read throw an IOException;
        /// the empty string then matches no engine.
        /// </summary>
        private static string ReadOrEmpty(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return "";
            }
        }

        /// <summary>
        /// Each TryTake waits only for the time left. For example, if a non-matching event arrives
        /// after 10 of the 30 seconds, the next wait is 20 seconds. Skipped events are consumed and
        /// lost.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> events, Func<T, bool> match = null)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (events.TryTake(out var next, deadline - DateTime.UtcNow))
            {
                // A null match accepts the first event.
                if (match?.Invoke(next) ?? true)
                    return next;
            }
            throw new TimeoutException("The expected callback did not come.");
        }

        private class Caller : IIkeV2EventsCallback, IOpenVpnEventsCallback
        {
            public readonly BlockingCollection<VpnConnection> States = new BlockingCollection<VpnConnection>();
            public readonly BlockingCollection<(VpnError VpnError, int? ErrorCode, VpnStateGatewayInfo VpnStateGatewayInfo, string Username)> Errors =
                new BlockingCollection<(VpnError, int?, VpnStateGatewayInfo, string)>();

            /// <summary>
            /// The initiator name is not kept for state changes; tests read it through
            /// GetCurrentConnection instead.
            /// </summary>
            public void StateChanged(VpnConnection args, string lastInitiatorWindowsUsername) => States.Add(args);

            public void ErrorOccured(IkeV2Error args, string lastInitiatorWindowsUsername) =>
                Errors.Add((args.VpnError, args.ErrorCode, args.VpnStateGatewayInfo, lastInitiatorWindowsUsername));

            /// <summary>
            /// An OpenVPN error carries no error code, so null keeps one tuple shape for both
            /// protocols.
            /// </summary>
            public void ErrorOccured(OpenVpnError args, string lastInitiatorWindowsUsername) =>
                Errors.Add((args.VpnError, null, args.VpnStateGatewayInfo, lastInitiatorWindowsUsername));
        }
    }
}
