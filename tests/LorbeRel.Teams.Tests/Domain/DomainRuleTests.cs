/*
 * Checks domain rules through DomainHarness, which resolves the domain services, lets a test set
 * what its Api answers, publishes events and keeps the published events and a log of outgoing
 * calls. Each test builds its own harness, disposes it at the end, and first sets state by signing
 * in, publishing events or calling settings. It then reads back the published events, the log, the
 * IKEv2 side's last DNS servers or the fake timers that it runs by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.IpInsights;
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.Domain.Settings.AutoConnect;
using LorbeRel.Teams.Domain.Settings.AutoConnect.Events;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.Vpn.Models;
using LorbeRel.Teams.Domain.WiFi;
using Xunit;
using GatewaysService = LorbeRel.Teams.Domain.Gateways.Gateways;

namespace LorbeRel.Teams.Tests.Domain
{
    /// <summary>
    /// The rules the domain's jobs rest on.
    /// </summary>
    public class DomainRuleTests
    {
        /// <summary>
        /// Short names for the technologies so the expected try orders below read as one row each.
        /// </summary>
        private const VpnTechnology Ike = VpnTechnology.IkeV2;
        private const VpnTechnology Udp = VpnTechnology.OpenUdp;
        private const VpnTechnology Tcp = VpnTechnology.OpenTcp;

        [Fact]
        public async Task ProtocolTryOrder_FollowsTheSettingAndWhatWorkedOnThisNetwork()
        {
            using var h = new DomainHarness();
            var chooser = h.Get<IVpnProtocolChooser>();
            var all = new[] { Ike, Tcp, Udp };

            // With all three technologies, IKEv2 is tried twice, then UDP, then TCP, and the sixth
            // call starts over with IKEv2.
            Assert.Equal(new[] { Ike, Ike, Udp, Tcp, Ike }, Order(chooser, all, 5));
            // The order does not follow the array passed in: TCP is listed first, yet UDP is tried
            // first, and the third call wraps back to UDP.
            Assert.Equal(new[] { Udp, Tcp, Udp }, Order(chooser, new[] { Tcp, Udp }, 3));

            // Five connects that succeed over UDP on this network, each after a Reset, change the
            // order that follows.
            for (var i = 0; i < 5; i++)
            {
                chooser.Reset(all);
                await h.Publish(new VpnStateChangedEvent(VpnState.Connected, new VpnStateGatewayInfo("10.0.1.2", "Berlin", 1, GatewayType.Private, Udp, 1), true));
            }
            // After those five successes, UDP takes the first five tries, then TCP twice, then
            // IKEv2 once.
            Assert.Equal(new[] { Udp, Udp, Udp, Udp, Udp, Tcp, Tcp, Ike }, Order(chooser, all, 8));

            // A fixed OpenVPN TCP setting takes over from both the default order and what worked
            // before, so TCP is tried again on the second call as well.
            await h.Publish(new VpnProtocolSettingChangedEvent(VpnProtocolSetting.OpenVpnTcp));
            Assert.Equal(new[] { Tcp, Tcp }, Order(chooser, all, 2));
        }

        [Fact]
        public async Task AGatewayWithNoServers_EndsInNoValidServers()
        {
            using var h = new DomainHarness();
            await h.SignIn();

            // Gateway 9 is built with no servers at all.
            await h.Connect(DomainHarness.Gw(9, "Empty", GatewayType.Private));

            // The failure comes back as a published connect exception event, not as an exception
            // thrown by Connect.
            Assert.IsType<NoValidServersException>(h.Published<VpnConnectExceptionEvent>().Single().Exception);
            // No log line starts with "connect", so the empty gateway stopped the attempt before
            // the VPN side was asked to connect.
            Assert.DoesNotContain(h.Log(), l => l.StartsWith("connect"));
        }

        [Fact]
        public async Task BestServer_IsTheNearest_AvoidingADislikedOneAsCloseAsAnother()
        {
            using var h = new DomainHarness();
            var picker = h.Get<IBestServerPicker>();
            // Sydney is far from the user; the two Brno servers are almost the same distance from
            // Prague, so either would be nearest.
            var sydney = DomainHarness.Srv("10.0.2.1", Udp, -33.87, 151.21);
            var brno = DomainHarness.Srv("10.0.4.1", Udp, 49.19, 16.61);
            var brnoToo = DomainHarness.Srv("10.0.4.2", Udp, 49.20, 16.60);

            // The insight event places the user in Prague, which is what the picker measures
            // distance from.
            await h.Publish(new IpInsightsChangedOnlineEvent(new IpInsight { Ip = "198.51.100.7", Coordinates = DomainHarness.Prague }));
            picker.DislikeIp(brno.Ip);
            // Repeated twenty times so that a pick varying between calls would show; the disliked
            // server is passed over every time for its equally close neighbour.
            Assert.All(Enumerable.Range(0, 20), _ => Assert.Same(brnoToo, picker.GetBestServer(new List<Server> { sydney, brno, brnoToo })));
            // With no other close server, the disliked one still wins over Sydney, so disliking
            // only breaks a near tie and never excludes a server.
            Assert.Same(brno, picker.GetBestServer(new List<Server> { sydney, brno }));
        }

        [Fact]
        public async Task MfaCommands_OfferOnlyEnabledMethods()
        {
            using var h = new DomainHarness();
            h.Api.Mfa = new List<MfaConfigurationItem>
            {
                new MfaConfigurationItem { Method = MfaType.Totp, Enabled = true },
                new MfaConfigurationItem { Method = MfaType.Sms, Enabled = false },
                new MfaConfigurationItem { Method = MfaType.Recovery, Enabled = true }
            };
            // Every sign-in now fails with the must-enter-MFA error, which carries the MFA token.
            h.Api.LoginError = DomainHarness.MustEnterMfa();

            await Assert.ThrowsAsync<MustEnterMfaException>(() => h.SignIn());
            // The MFA configuration is fetched using the token from the error.
            Assert.Contains("mfa configuration mfa-token", h.Log());
            // SMS is left out because it is disabled, and the enabled methods keep their
            // configured order.
            Assert.Equal(new[] { MfaType.Totp, MfaType.Recovery }, h.Published<MustEnterMfaCmd>().Single().SupportedMfaList.Select(m => m.Method).ToArray());

            // A must-set-up-MFA error needs no configuration lookup and publishes its own command
            // just once.
            h.Api.LoginError = new MustSetupMfaException("setup-token", 403, 4030, "set up", new Dictionary<string, string>(), (m, e) => { });
            await Assert.ThrowsAsync<MustSetupMfaException>(() => h.SignIn());
            Assert.Single(h.Published<MustSetupMfaCmd>());
        }

        [Fact]
        public async Task TrustedWiFi_KeepsAutoConnectOff_UntilItIsNoLongerTrusted()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            var settings = h.Get<IAutoConnectSettings>();
            await settings.AddTrustedNetwork("home");
            // Adding the same network a second time still publishes a change, as the count of two
            // below shows.
            await settings.AddTrustedNetwork("home");
            await h.Publish(new WiFiChangedEvent("home"));
            // Auto-connect is switched on while the current Wi-Fi is trusted, so it must not
            // connect.
            await settings.SetIsWiFiAutoConnectEnabled(true);
            Assert.Equal(2, h.Published<AutoConnectTrustedNetworksChangedEvent>().Count);
            Assert.DoesNotContain(h.Log(), l => l.StartsWith("connect"));

            // Once the current network is no longer trusted, auto-connect starts a connection, and
            // UntilConnected waits for it.
            await settings.RemoveTrustedNetwork("home");

            await h.UntilConnected();
        }

        [Fact]
        public async Task ExpiringData_RefreshesAtExpiry_LaterOnFailureOrNoExpiry_AndNotAfterLogout()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            // The gateways service's timer, driven by hand; Due is how long until the next
            // refresh.
            var timer = h.TimerOf<GatewaysService>();
            // Right after sign-in, the first load is due in 300 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(300), timer.Due);

            timer.RunIfDue(timer.Due);
            Assert.Contains("gateways", h.Log());
            // After a load, the next refresh is set for when the data the Api returned expires,
            // just under an hour ahead.
            Assert.InRange(timer.Due, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));

            h.Api.ExpiresAt = null;
            await h.Publish(new ExpireDataCmd<List<Gateway>>());
            timer.RunIfDue(TimeSpan.FromMilliseconds(10));
            // Data with no expiry schedules no further refresh, so Due reads TimeSpan.MaxValue.
            Assert.Equal(TimeSpan.MaxValue, timer.Due);

            h.Api.Failure = new NetworkException(new TimeoutException("offline"), (m, e) => { });
            var published = h.Published<GatewaysChangedEvent>().Count;
            await h.Publish(new ExpireDataCmd<List<Gateway>>());
            timer.RunIfDue(TimeSpan.FromMilliseconds(10));
            Assert.Equal(TimeSpan.MaxValue, timer.Due);
            // A failed fetch leaves Due at TimeSpan.MaxValue and publishes no new gateway list.
            Assert.Equal(published, h.Published<GatewaysChangedEvent>().Count);

            await h.Get<IUser>().Logout();
            // Logging out clears the pending refresh.
            Assert.Null(timer.Pending);
        }

        [Fact]
        public async Task ThreatBlock_ForcedByTheOrganization_OverridesTheUser_WithoutReconnecting()
        {
            using var h = new DomainHarness();
            h.Api.RemoteSettings.ForceThreatBlock = true;
            await h.SignIn();
            // Runs the pending timers so the remote settings that force threat block are loaded
            // before connecting.
            h.RunTimers(TimeSpan.FromMilliseconds(10));
            await h.Connect(DomainHarness.Vienna);
            await h.UntilConnected();
            // The connection got the threat-block DNS server even though the user never turned
            // threat block on.
            Assert.Equal(IPAddress.Parse("10.9.9.9"), h.IkeV2.LastDnsServers.PrimaryDns.Value);

            await h.Get<IGeneralSettings>().SetIsThreatBlockEnabled(true);
            await h.Get<IGeneralSettings>().SetIsThreatBlockEnabled(false);
            // Turning threat block on and then off leaves it on, and the event says the value is
            // forced.
            var setting = h.Published<ThreatBlockSettingChangedEvent>().Last();
            Assert.True(setting.NewValue && setting.IsForced);

            h.Api.RemoteSettings = new UserRemoteSettings();
            await h.Publish(new ExpireDataCmd<UserRemoteSettings>());
            // New settings without the force are loaded once the expired data is fetched again.
            h.RunTimers(TimeSpan.FromMilliseconds(10));

            // Threat block is now off, following the user's last choice.
            Assert.False(h.Published<ThreatBlockSettingChangedEvent>().Last().NewValue);
            // The change of DNS setting did not cause a second connect.
            Assert.Single(h.Log(), l => l.StartsWith("connect"));
        }

        [Fact]
        public void NoCredentialsOrUserInfo_EqualsNullOnly()
        {
            ServiceCredentials noCredentials = null;
            UserInfo noUser = null;

            // Comparing a null reference with == or != must not throw and must treat both null
            // sides as equal.
            Assert.True(noCredentials == null);
            Assert.False(noCredentials != null);
            Assert.True(noUser == null);
            // A real user never equals null.
            Assert.False(new UserInfo { Identifier = "u1", Email = "u1@org.example" } == noUser);
        }

        /// <summary>
        /// Resets the chooser to the given technologies and collects Current after each of count
        /// MoveToNext calls; the Reset makes each sequence start from the beginning.
        /// </summary>
        private static VpnTechnology[] Order(IVpnProtocolChooser chooser, VpnTechnology[] available, int count)
        {
            chooser.Reset(available);
            return Enumerable.Range(0, count).Select(_ => chooser.MoveToNext().Current).ToArray();
        }
    }
}
