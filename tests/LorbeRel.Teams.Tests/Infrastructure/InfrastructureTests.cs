/*
 * Integration tests built on InfrastructureHarness. They cover a LiteDB round trip of gateway
 * lists, the FlareNet updater against a feed served by ApiServer, the kill switch service over a
 * channel whose every call faults, and MQTT notifications against a local mosquitto broker over
 * TLS. xUnit builds a new instance of the class for each test, so each test gets its own
 * container, server and temp folders, and Dispose cleans them up. The two nested fakes stand in
 * for the kill switch's in-process channel, and the Mosquitto class runs the broker as a child
 * process.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.ApiNotify;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Updates;
using LorbeRel.Teams.Infrastructure.KillSwitch;
using LorbeRel.Teams.Infrastructure.ServiceChannel;
using LorbeRel.Teams.Tests.Domain;
using MQTTnet.Exceptions;
using Xunit;

namespace LorbeRel.Teams.Tests.Infrastructure
{
    /// <summary>
    /// xUnit runs classes that share this collection name one after another, never in parallel.
    /// </summary>
    [Collection("LiteDB")]
    public class InfrastructureTests : IDisposable
    {
        /// <summary>
        /// Created once per test, because xUnit constructs the class anew for each fact.
        /// </summary>
        private readonly InfrastructureHarness _h = new InfrastructureHarness();

        public void Dispose() => _h.Dispose();

        [Fact]
        public async Task LiteDbRepository_KeepsAndReadsBackOptionValues()
        {
            var repository = _h.Get<IRepository>();
            // One server has coordinates and one has none, so the read-back checks both a set and
            // an absent GeoCoordinate.
            var gateways = new Expiring<List<Gateway>>
            {
                ExpiresAt = ApiServer.Expires,
                Data = new List<Gateway>
                {
                    new Gateway
                    {
                        Id = 7, Identifier = "de", Name = "Germany", Type = GatewayType.Shared, Servers = new[]
                        {
                            new Server { Ip = IPAddress.Parse("10.0.7.1"), Technology = VpnTechnology.IkeV2, GeoCoordinate = new GeoCoordinate(52.5, 13.4) },
                            new Server { Ip = IPAddress.Parse("10.0.7.2"), Technology = VpnTechnology.OpenUdp }
                        }
                    }
                }
            };

            Assert.True(await repository.UpdateSingle("user-1", gateways.ToOption()));
            var read = (await repository.Get<Expiring<List<Gateway>>>("user-1")).Value;

            // Both sides are compared in UTC, so the check does not depend on the DateTime kind
            // the stored value is read back with.
            Assert.Equal(ApiServer.Expires, read.ExpiresAt.Value.ToUniversalTime());
            var servers = read.Data.Single().Servers.ToList();
            // Addresses are compared as strings, paired with their technology, in stored order.
            Assert.Equal(new[] { ("10.0.7.1", VpnTechnology.IkeV2), ("10.0.7.2", VpnTechnology.OpenUdp) }, servers.Select(s => (s.Ip.ToString(), s.Technology)));
            Assert.Equal((52.5, 13.4), (servers[0].GeoCoordinate.Value.Latitude, servers[0].GeoCoordinate.Value.Longitude));
            Assert.False(servers[1].GeoCoordinate.HasValue);

            // Writing None for the key and then reading it back shows that None removes the stored
            // value.
            await repository.UpdateSingle("user-1", Option<Expiring<List<Gateway>>>.None);
            Assert.False((await repository.Get<Expiring<List<Gateway>>>("user-1")).HasValue);
        }

        [Fact]
        public async Task FlareNetUpdater_FindsDownloadsAndReportsTheUpdate_Once()
        {
            // The "other" channel has the higher version, 999.9. Picking 999.1 shows the updater
            // goes by the channel named after UpdateChannel, not by the highest version.
            _h.Server
                .On("GET /win/latest/update.xml", 200, $@"<updates><channel name=""other""><version>999.9.0.0</version><package>other.exe</package></channel>
                    <channel name=""{_h.UpdateChannel}""><version>999.1.0.0</version><title>Teams 999.1</title><description>Fixes</description><package>setup.exe</package></channel></updates>")
                .On("GET /win/latest/setup.exe", 200, "the package");
            var updater = _h.Get<IUpdater>();
            EntryProgram.Ensure();

            var update = (await updater.GetUpdate()).Value;
            // The second call must give an equal update without fetching setup.exe again, which
            // the single recorded request checks.
            var again = await updater.GetUpdate();

            // AppVersionWhenGotUpdate must equal the version of the running entry assembly.
            Assert.Equal(("Teams 999.1", "Fixes", EntryAssemblyInfo.Version.ToString()), (update.Title, update.Description, update.AppVersionWhenGotUpdate));
            Assert.Equal(update, again.Value);
            Assert.Single(_h.Server.Requests("GET /win/latest/setup.exe"));
            // The package lands in temp/FlareNet/<channel>/<version>/<package>. That is why the
            // harness deletes the channel folder on Dispose.
            Assert.Equal("the package", File.ReadAllText(Path.Combine(Path.GetTempPath(), "FlareNet", _h.UpdateChannel, "999.1.0.0", "setup.exe")));
        }

        [Fact]
        public async Task FlareNetUpdater_UnreachableFeed_IsANetworkError()
        {
            // An empty 503 answer from the feed must surface as NetworkException, not as an HTTP
            // or parse error.
            _h.Server.On("GET /win/latest/update.xml", 503, "");

            await Assert.ThrowsAsync<NetworkException>(() => _h.Get<IUpdater>().GetUpdate());
        }

        [Fact]
        public async Task AFaultFromTheService_ReachesTheCallerWithoutRetrying()
        {
            // Built by hand so FaultingChannels replaces the real in-process channel factory.
            var killSwitch = new KillSwitchService(_h.Get<IEvents>(), new FakeLog(), new FaultingChannels());

            var call = killSwitch.BlockNonVpnTraffic();

            // Bounds the wait at 10 seconds. A call that keeps retrying fails this assert instead
            // of hanging the test.
            Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(10))));
            // The FaultException raised by the channel reaches the caller as
            // ServiceFaultException.
            await Assert.ThrowsAsync<ServiceFaultException>(() => call);
        }

        [Fact]
        public async Task MqttNotifications_BrokerWithoutThePinnedKey_IsRefused()
        {
            using (var broker = new Mosquitto())
            {
                var notifications = _h.Get<IApiNotificationsService>();
                var tokens = new NotificationTokens { Endpoint = new Uri($"mqtts://127.0.0.1:{broker.Port}"), Username = "member", Password = "secret" };

                // The broker accepts anonymous clients, so the only thing that can refuse this
                // client is its own TLS check of the self-signed certificate.
                var thrown = await Assert.ThrowsAsync<MqttException>(() => notifications.StartListening(tokens, "client-1"));

                // The expected chain is an MqttException wrapping an MqttCommunicationException,
                // which wraps the AuthenticationException from the TLS handshake.
                Assert.IsType<MqttCommunicationException>(thrown.InnerException);
                Assert.IsType<AuthenticationException>(thrown.InnerException.InnerException);
            }
        }


        /// <summary>
        /// Debian's mosquitto on a free loopback port, over TLS with a self-signed certificate made
        /// for the test, accepting any client: only the certificate check can refuse one.
        /// </summary>
        private sealed class Mosquitto : IDisposable
        {
            /// <summary>
            /// Holds the key, the certificate and the broker config. It is deleted after the
            /// process exits.
            /// </summary>
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "lorberel-mqtt-" + Guid.NewGuid().ToString("N"));
            private readonly Process _process;

            public Mosquitto()
            {
                Port = ApiServer.FreePort();
                Directory.CreateDirectory(_folder);
                // -nodes leaves the key unencrypted, so mosquitto can load it without a
                // passphrase. The 2-day certificate has CN 127.0.0.1. WaitForExit makes sure both
                // files exist before the config names them.
                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout {_folder}/key.pem -out {_folder}/cert.pem").WaitForExit();
                // Readable by the user mosquitto drops to when started as root.
                Run("chmod", $"644 {_folder}/key.pem").WaitForExit();
                // The broker listens only on loopback at the free port, serves TLS with the new
                // pair, lets anyone in and keeps no state between runs.
                File.WriteAllText(Path.Combine(_folder, "mosquitto.conf"),
                    $"listener {Port} 127.0.0.1\ncertfile {_folder}/cert.pem\nkeyfile {_folder}/key.pem\nallow_anonymous true\npersistence false\n");
                // Uses /usr/sbin/mosquitto when it exists, otherwise whatever "mosquitto" resolves
                // to on PATH.
                _process = Run(File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto", $"-c {_folder}/mosquitto.conf");
                // Returns only once a TCP connect succeeds, so tests never race the broker's
                // startup.
                WaitUntilListening();
            }

            public int Port { get; }

            public void Dispose()
            {
                // Kill only if still running. WaitForExit comes before the delete, so the broker
                // no longer holds its files when the folder is removed.
                if (!_process.HasExited)
                    _process.Kill();
                _process.WaitForExit();
                Directory.Delete(_folder, true);
            }

            /// <summary>
            /// Both output streams are redirected and drained asynchronously with empty handlers,
            /// so a chatty child cannot block on a full pipe.
            /// </summary>
            private static Process Run(string file, string arguments)
            {
                var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
                process.OutputDataReceived += (s, e) => { };
                process.ErrorDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                return process;
            }

            /// <summary>
            /// Probes up to 100 times, 50 ms apart, so about 5 seconds plus connect time. After
            /// each failed probe it fails fast if mosquitto has already exited.
            /// </summary>
            private void WaitUntilListening()
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        using (var probe = new TcpClient())
                        {
                            probe.Connect(IPAddress.Loopback, Port);
                            return;
                        }
                    }
                    catch (SocketException)
                    {
                        Assert.False(_process.HasExited, "mosquitto exited");
                        Task.Delay(50).Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Both overloads ignore the endpoint and the callback and wrap a new FaultingKillSwitch.
        /// The cast through object compiles for any T but throws InvalidCastException for any
        /// contract the fake does not implement.
        /// </summary>
        private sealed class FaultingChannels : IInprocChannelFactory
        {
            public SafeChannel<T> Create<T>(string endpoint, object callback) where T : class => Create<T>(endpoint);

            public SafeChannel<T> Create<T>(string endpoint) where T : class => new SafeChannel<T>((T)(object)new FaultingKillSwitch());
        }

        /// <summary>
        /// A kill switch channel whose service answers each call with a fault, as WCF does for an
        /// error the service does not map to a fault contract.
        /// </summary>
        private sealed class FaultingKillSwitch : ServiceContracts.KillSwitch.IKillSwitchService, ICommunicationObject
        {
            /// <summary>
            /// Returns a faulted task rather than throwing, so the fault shows up on await, as it
            /// does for an asynchronous channel call.
            /// </summary>
            public Task BlockNonVpnTraffic() => Task.FromException(new FaultException("The server was unable to process the request."));
            public Task StopBlockingTraffic() => BlockNonVpnTraffic();

            /// <summary>
            /// Always reports Opened, so the channel looks usable and every call goes straight to
            /// the faulting methods.
            /// </summary>
            public CommunicationState State => CommunicationState.Opened;
            public event EventHandler Closed { add { } remove { } }
            public event EventHandler Closing { add { } remove { } }
            public event EventHandler Faulted { add { } remove { } }
            public event EventHandler Opened { add { } remove { } }
            public event EventHandler Opening { add { } remove { } }
            public void Abort() { }
            public void Close() => Abort();
            public void Close(TimeSpan timeout) => Abort();
            /// <summary>
            /// Only the synchronous Open, Close and Abort are no-ops. The Begin/End pairs throw
            /// NotSupportedException.
            /// </summary>
            public IAsyncResult BeginClose(AsyncCallback callback, object state) => throw new NotSupportedException();
            public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
            public void EndClose(IAsyncResult result) => throw new NotSupportedException();
            public void Open() { }
            public void Open(TimeSpan timeout) { }
            public IAsyncResult BeginOpen(AsyncCallback callback, object state) => throw new NotSupportedException();
            public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
            public void EndOpen(IAsyncResult result) => throw new NotSupportedException();
        }
    }
}
