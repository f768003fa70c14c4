using System;
using System.Collections.Concurrent;
using System.IO;
using DalnoTro.OpenVPNNetworkSdk;
using DalnoTro.Utils;
using LorbeRel.Teams.ServiceContracts.Vpn.Models;
using Xunit;

namespace LorbeRel.Teams.Tests.OpenVpn
{
    /// <summary>
    /// Runs OpenVpnManager against the engine found in Resources beside the assembly, as the
    /// service does (off Windows, the stubs/OpenVpn stand-in). Engines are machine state: the SDK
    /// kills every engine process at each connect, and the service tests count them.
    /// </summary>
    [Collection("Machine state")]
    public class OpenVpnManagerTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly VpnStateGatewayInfo _tag = new VpnStateGatewayInfo { HostName = "localhost", GatewayId = 7, ConnectAttemptId = 1 };

        private static OpenVpnManager<VpnStateGatewayInfo> CreateManager()
        {
            var enginePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources",
                Environment.Is64BitOperatingSystem ? "64bit" : "32bit", "openvpn-lorberelteams.exe");
            var options = new OpenVpnOptions("tapcalsatra", "TAP-LorbeRel Teams Windows Adapter V9",
                "{25e5f784-3628-4951-8434-3eac5a96fb20}", 1, executablePath: enginePath);
            return new OpenVpnManager<VpnStateGatewayInfo>(options, _ => { }, (_, _) => { });
        }

        private OpenVpnConnectionConfig<VpnStateGatewayInfo> Config(string username, string password) =>
            new OpenVpnConnectionConfig<VpnStateGatewayInfo>(username, password, "localhost",
                DalnoTro.OpenVPNNetworkSdk.TransportProtocol.Udp, _tag);

        private static void WaitFor<T>(BlockingCollection<T> events, Func<T, bool> match)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (events.TryTake(out var next, deadline - DateTime.UtcNow))
            {
                if (match(next))
                    return;
            }
            throw new TimeoutException("The expected event did not come.");
        }

        [Fact]
        public void ConnectReachesConnectedWithTheConfigTag_DisconnectReachesDisconnected()
        {
            var manager = CreateManager();
            var states = new BlockingCollection<(OpenVpnState State, Option<VpnStateGatewayInfo> Tag)>();
            manager.VpnStateChanged += (_, e) => states.Add(e);

            manager.Connect(Config("member@example.org", "secret"));
            WaitFor(states, e => e.State.ConnectionState == OpenVpnState.State.Connected
                                  && e.State.InternalStateName == "Connected" && e.Tag.Equals(_tag.ToOption()));
            Assert.Equal(OpenVpnState.State.Connected, manager.GetCurrentConnection().State.ConnectionState);

            manager.Disconnect();
            WaitFor(states, e => e.State.ConnectionState == OpenVpnState.State.Disconnected);
            Assert.Equal(OpenVpnState.State.Disconnected, manager.GetCurrentConnection().State.ConnectionState);
        }

        [Fact]
        public void EmptyPasswordRaisesAuthenticationError()
        {
            var manager = CreateManager();
            var errors = new BlockingCollection<(OpenVpnErrorType Type, string Error, Option<VpnStateGatewayInfo> Tag)>();
            var states = new BlockingCollection<OpenVpnState.State>();
            manager.ErrorOccurred += (_, e) => errors.Add(e);
            manager.VpnStateChanged += (_, e) => states.Add(e.State.ConnectionState);

            manager.Connect(Config("member@example.org", ""));
            WaitFor(errors, e => e.Type == OpenVpnErrorType.AuthenticationError && e.Tag.Equals(_tag.ToOption()));
            WaitFor(states, s => s == OpenVpnState.State.Disconnected);
            Assert.DoesNotContain(OpenVpnState.State.Connected, states);
        }
    }
}
