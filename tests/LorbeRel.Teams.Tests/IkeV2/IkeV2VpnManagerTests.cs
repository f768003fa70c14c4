/*
 * Runs the IKEv2 SDK's VPN manager against this machine to test how it refuses servers and how its
 * connection configs compare. The first test accepts one TLS connection on a loopback listener,
 * presents a self-signed certificate, and waits in ManagerRun for the manager's error and its
 * Disconnected state. It then checks that the bundled root certificate has been installed in the
 * machine store, and removes it afterwards only if the test was the one to install it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DalnoTro.IkeV2NetworkSdk;
using DalnoTro.Utils;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using Xunit;

namespace LorbeRel.Teams.Tests.IkeV2
{
    /// <summary>
    /// Tests in the "Machine state" collection run one at a time, since this one changes the
    /// machine's root certificates and binds a fixed port.
    /// </summary>
    [Collection("Machine state")]
    public class IkeV2VpnManagerTests
    {
        [Fact]
        public async Task AServerWhoseCertificateIsNotFromTheBundledRootIsRefused_AfterTheRootIsInstalled()
        {
            var bundledRoot = MachineRoots.BundledRoot();
            // Recorded so the finally block puts the root store back as it was.
            var wasInstalled = MachineRoots.Contains(bundledRoot);
            var listener = new TcpListener(IPAddress.Loopback, 4443);
            listener.Start();
            try
            {
                // Started before the manager, so the listener is already waiting when the
                // manager's connection arrives.
                var handshake = RefuseOneHandshake(listener);
                var run = new ManagerRun("localhost");

                // The discards are the message and the tag, which this test does not check.
                var (error, rasErrorCode, _, _) = await run.Error();

                // True means the manager opened a TLS connection here and broke off the handshake
                // when it saw the self-signed certificate.
                Assert.True(await handshake);
                Assert.Equal(IkeV2ErrorType.Other, error);
                // No RAS error code, so the refusal happened before a RAS connection was dialled.
                Assert.Null(rasErrorCode);
                Assert.DoesNotContain(IkeV2State.State.Connected, run.States);
                // The manager installed the bundled root even though the connection itself failed.
                Assert.True(MachineRoots.Contains(bundledRoot));
            }
            finally
            {
                listener.Stop();
                if (!wasInstalled)
                {
                    // Only a root that this test installed is removed.
                    MachineRoots.With(store => store.Remove(bundledRoot));
                }
            }
        }

        [Fact]
        public void ConfigsOfEqualContent_AreEqualAsObjectsAndAsKeys()
        {
            var tag = new VpnStateGatewayInfo { HostName = "vpn.example", GatewayId = 7, ConnectAttemptId = 1 };
            // Typed as object so that the Equals(object) override is the one used.
            object config = new IkeV2VpnConnectionConfig<VpnStateGatewayInfo>("vpn.example", "member", "secret", tag);
            // Passing IPAddress.Any explicitly must give a config equal to one built without that
            // argument.
            var same = new IkeV2VpnConnectionConfig<VpnStateGatewayInfo>("vpn.example", "member", "secret", tag, IPAddress.Any);

            Assert.True(config.Equals(same));
            // Finding it in a HashSet also needs the two hash codes to agree.
            Assert.Contains(same, new HashSet<object> { config });
        }

        /// <summary>
        /// Answers one client's TLS handshake with a self-signed localhost certificate and tells
        /// whether the client broke the handshake off.
        /// </summary>
        private static async Task<bool> RefuseOneHandshake(TcpListener listener)
        {
            X509Certificate2 certificate;
            // The Type overload looks the resource up under the test class's namespace.
            using (var stream = typeof(IkeV2VpnManagerTests).Assembly.GetManifestResourceStream(typeof(IkeV2VpnManagerTests), "localhost.pfx"))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                // The certificate file is opened with an empty password.
                certificate = new X509Certificate2(bytes.ToArray(), "");
            }

            using (var client = await listener.AcceptTcpClientAsync())
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    await ssl.AuthenticateAsServerAsync(certificate);
                    // A handshake that completes means the client accepted the certificate.
                    return false;
                }
                catch (Exception e) when (e is IOException || e is AuthenticationException)
                {
                    // An I/O or authentication error on the server side means the client closed
                    // the handshake.
                    return true;
                }
            }
        }

        /// <summary>
        /// The manager as the VPN service builds it (ServiceModule: entry name, 2 retries), asked
        /// to connect to one host, with what it raises.
        /// </summary>
        private class ManagerRun
        {
            /// <summary>
            /// Completed by the first error only; TrySetResult ignores any errors after that.
            /// </summary>
            private readonly TaskCompletionSource<(IkeV2ErrorType, int?, string, Option<VpnStateGatewayInfo>)> _error =
                new TaskCompletionSource<(IkeV2ErrorType, int?, string, Option<VpnStateGatewayInfo>)>();
            /// <summary>
            /// A concurrent queue, because the manager may raise state changes on other threads.
            /// </summary>
            private readonly ConcurrentQueue<IkeV2State.State> _states = new ConcurrentQueue<IkeV2State.State>();
            /// <summary>
            /// Set once this run's connection reports Disconnected.
            /// </summary>
            private readonly TaskCompletionSource<bool> _disconnected = new TaskCompletionSource<bool>();

            public ManagerRun(string hostName)
            {
                var tag = new VpnStateGatewayInfo { HostName = hostName, GatewayId = 7, ConnectAttemptId = 1 };
                var manager = new IkeV2VpnManager<VpnStateGatewayInfo>("LorbeRel Teams IKEv2 Connection", 2);
                manager.ErrorOccured += (_, args) => _error.TrySetResult(args);
                manager.VpnStateChanged += (_, args) =>
                {
                    _states.Enqueue(args.connectionState.ConnectionState);
                    // Disconnected events for another tag, or with no tag (read as null), do not
                    // end the run.
                    if (args.connectionState.ConnectionState == IkeV2State.State.Disconnected && Equals(args.tag.IfNull(null), tag))
                    {
                        _disconnected.TrySetResult(true);
                    }
                };
                manager.Connect(new IkeV2VpnConnectionConfig<VpnStateGatewayInfo>(hostName, "member", "secret", tag));
            }

            public IkeV2State.State[] States => _states.ToArray();

            public async Task<(IkeV2ErrorType error, int? rasErrorCode, string message, Option<VpnStateGatewayInfo> tag)> Error()
            {
                // Waits for both the error and this tag's disconnect; if the 30-second delay
                // finishes first, Assert.Same fails.
                var ended = Task.WhenAll(_error.Task, _disconnected.Task);
                Assert.Same(ended, await Task.WhenAny(ended, Task.Delay(TimeSpan.FromSeconds(30))));
                return await _error.Task;
            }
        }
    }
}
