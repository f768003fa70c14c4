/*
 * Checks each job of the domain from the outside. Every test builds its own DomainHarness, drives
 * the job through the domain's public interfaces, and asserts on the harness's log lines,
 * published events, repository contents or adapter state. Time is moved by firing FakeTimers by
 * hand. DomainHarness.Until waits for work that finishes asynchronously, and Relaunch checks what
 * survives a restart on the same storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Gateways;
using LorbeRel.Teams.Domain.IpInsights;
using LorbeRel.Teams.Domain.Organizations;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.Settings.AutoConnect;
using LorbeRel.Teams.Domain.Settings.GeneralSettings;
using LorbeRel.Teams.Domain.Settings.Protocol;
using LorbeRel.Teams.Domain.Updates;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.Vpn;
using LorbeRel.Teams.Domain.Vpn.Events;
using LorbeRel.Teams.Domain.Vpn.Models;
using LorbeRel.Teams.Domain.VpnStatus;
using LorbeRel.Teams.Domain.WiFi;
using Xunit;
using OrganizationInfo = LorbeRel.Teams.Domain.User.User.OrganizationInfo;

namespace LorbeRel.Teams.Tests.Domain
{
    /// <summary>
    /// One test per job of the domain, through its classes as the app joins them.
    /// </summary>
    public class DomainJobTests
    {
        [Fact]
        public async Task FindsTheOrganizationsSignInMethods()
        {
            using var h = new DomainHarness();
            // Unknown sits between two real methods, so the assertion shows that it is dropped and
            // that the order of the others is kept.
            h.Api.Methods = new List<AuthenticationMethodType> { AuthenticationMethodType.Google, AuthenticationMethodType.Unknown, AuthenticationMethodType.Okta };

            var methods = await h.Get<IOrganizations>().GetAuthenticationMethods("org");

            Assert.Equal(new[] { AuthenticationMethodType.Google, AuthenticationMethodType.Okta }, methods.ToArray());
        }

        [Fact]
        public async Task PasswordSignIn_LoadsTheUsersDataAndLogsIn()
        {
            using var h = new DomainHarness();

            await h.SignIn();

            // The password login comes first and the current-user lookup second, before any other
            // call.
            Assert.Equal(new[] { "login org u1@org.example", "current user" }, h.Log().Take(2));
            Assert.Equal("org", h.Published<UserLoggedInEvent>().Single().OrganizationId);
            Assert.True(h.Published<ServiceCredentialsChangedEvent>().Single().ServiceCredentials.HasValue);
            Assert.True(h.Published<UserServicesChangedEvent>().Single().IsVpnServiceActive);
            // The organization is read back from the current user's stored state, not from the
            // event.
            Assert.Equal("org", (await h.Get<ICurrentUserStateRepository>().Get<OrganizationInfo>()).Value.OrganizationId);
        }

        [Fact]
        public async Task ThirdPartySignIn_OpensTheProvidersPageAndPollsUntilAccepted()
        {
            using var h = new DomainHarness();
            // Only the gateway cache is prepared, because this sign-in goes through the provider
            // flow instead of SignIn.
            await h.CacheGateways();
            // The first poll is refused and the second accepted, so exactly two polls happen. A
            // third poll would throw on the empty queue.
            h.Api.OAuthVerified.Enqueue(false);
            h.Api.OAuthVerified.Enqueue(true);

            await h.Get<IUser>().LoginWith3rdParty("org", AuthenticationProvider.Okta);

            Assert.Equal(new Uri("https://login.example.org/Okta"), h.Published<RedirectUserToLoginUrlEvent>().Single().Uri);
            Assert.Equal(2, h.Log().Count(l => l == "poll auth-code"));
            Assert.Single(h.Published<UserLoggedInEvent>());
        }

        [Fact]
        public async Task TwoFactorSignIn_CompletesWithTheCode()
        {
            using var h = new DomainHarness();
            // Login fails with the MFA exception. SignIn lets it propagate, and no tokens are
            // stored.
            h.Api.LoginError = DomainHarness.MustEnterMfa();

            await Assert.ThrowsAsync<MustEnterMfaException>(() => h.SignIn());
            Assert.Empty(h.Published<UserLoggedInEvent>());

            // LoginMfa ignores LoginError, so this call stores tokens and completes the sign-in.
            await h.Get<IUser>().LoginMfa("org", "123456", MfaType.Totp);

            Assert.Contains("login mfa 123456 Totp", h.Log());
            Assert.Single(h.Published<UserLoggedInEvent>());
        }

        [Fact]
        public async Task RestoresTheSessionAtLaunch_WithoutAskingTheApi()
        {
            using var first = new DomainHarness();
            await first.SignIn();

            using var relaunched = await first.Relaunch();

            Assert.Equal("org", relaunched.Published<UserLoggedInEvent>().Single().OrganizationId);
            Assert.True(relaunched.Published<UserServicesChangedEvent>().Single().IsVpnServiceActive);
            // The restored session comes from the repository shared with the first harness, so
            // GetCurrentUser is never called after the relaunch.
            Assert.DoesNotContain("current user", relaunched.Log());

            using var fresh = new DomainHarness();
            // Empty storage gives a logged-out event instead of a login.
            await fresh.Get<IUser>().TryLoginFromStorage();
            Assert.Single(fresh.Published<UserLoggedOutEvent>());
        }

        [Fact]
        public async Task LoadsGatewaysSortedByDistance_ForTheChosenProtocol()
        {
            using var h = new DomainHarness();
            // A gateway with no servers. The first assertion expects it last in the distance
            // order.
            h.Api.Gateways.Add(DomainHarness.Gw(9, "Empty", GatewayType.Private));
            await h.SignIn();
            // Gives the domain Prague as the current location, so distances are measured from
            // there.
            await h.Publish(new IpInsightsChangedOnlineEvent(h.Api.IpInsight));
            await h.Get<IGateways>().ForceRefresh();
            Assert.Equal("Empty", h.Published<GatewaysChangedEvent>().Last().GatewaysOrderedByDistance.Last().Name);

            var protocolSettings = h.Get<IVpnProtocolSettings>();
            // Passes back whatever conflict the settings report for IkeV2, so the change is
            // accepted as the settings would expect.
            await protocolSettings.SetVpnProtocol(VpnProtocolSetting.IkeV2, protocolSettings.GetConflict(VpnProtocolSetting.IkeV2));

            await h.Get<IGateways>().ForceRefresh();

            var gateways = h.Published<GatewaysChangedEvent>().Last();
            Assert.Contains("gateways near 50.08", h.Log());
            // With IkeV2 chosen, Sydney (OpenUdp only) and Empty (no servers) drop out. Vienna at
            // about 250 km comes before Berlin at about 280 km.
            Assert.Equal(new[] { "Vienna", "Berlin" }, gateways.GatewaysOrderedByDistance.Select(g => g.Name));
            Assert.Equal(new[] { "Berlin", "Vienna" }, gateways.GatewaysOrderedByName.Select(g => g.Name));
        }

        [Fact]
        public async Task ConnectsTryingProtocolsInOrder_ThenDisconnects()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            // Berlin's IkeV2 server is made unreachable before connecting.
            h.Unreachable.Add("10.0.1.1");

            await h.Connect(DomainHarness.Berlin);
            await h.UntilConnected();

            // IkeV2 is tried twice on the unreachable server, then OpenUdp on the next server
            // succeeds, so OpenTcp is never tried.
            Assert.Equal(new[] { "connect IkeV2 10.0.1.1", "connect IkeV2 10.0.1.1", "connect OpenUdp 10.0.1.2" }, h.Log().Where(l => l.StartsWith("connect")));
            // The two IkeV2 tries carry different attempt ids.
            Assert.Equal(2, h.IkeV2.Attempts.Select(a => a.ConnectAttemptId).Distinct().Count());
            Assert.Equal("10.0.1.2", h.Get<ICurrentConnection>().ActiveInfo.HostName.Value);

            await h.Get<IVpn>().Disconnect();

            Assert.Contains("disconnect 10.0.1.2", h.Log());
            Assert.False(h.Get<ICurrentConnection>().IsActive);
        }

        [Fact]
        public async Task ReconnectsAfterADrop_ToTheSameServerUnderANewAttempt()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            await h.Connect(DomainHarness.Vienna);
            await h.UntilConnected();
            var dropped = h.IkeV2.Connected;

            // The adapter's own Disconnect stands for a dropped tunnel. The domain is expected to
            // reconnect without a call from the test.
            await h.IkeV2.Disconnect();
            await DomainHarness.Until(() => h.Published<VpnStateChangedEvent>().Count(e => e.State == VpnState.Connected) == 2);

            Assert.Equal(new[] { "connect IkeV2 10.0.3.1", "connect IkeV2 10.0.3.1" }, h.Log().Where(l => l.StartsWith("connect")));
            Assert.NotEqual(dropped.ConnectAttemptId, h.IkeV2.Connected.ConnectAttemptId);
            // SkipWhile drops the states before the first Connected. After that the test expects
            // Connecting and then Connected, with no Disconnected published for the drop.
            Assert.Equal(new[] { VpnState.Connected, VpnState.Connecting, VpnState.Connected },
                h.Published<VpnStateChangedEvent>().Select(e => e.State).SkipWhile(s => s != VpnState.Connected).ToArray());
        }

        [Fact]
        public async Task AutoConnectsAtLaunch_ToTheOrganizationsGateway()
        {
            using var first = new DomainHarness();
            await first.SignIn();
            await first.Get<IAutoConnectSettings>().SetIsAppAutoConnectEnabled(true);
            // Turning the setting on does not connect in the running session. The connect is
            // expected only at the next launch.
            Assert.DoesNotContain(first.Log(), l => l.StartsWith("connect"));

            using var relaunched = await first.Relaunch();

            await relaunched.UntilConnected();
            // Berlin is the only Private gateway, and the attempt goes to its first server,
            // 10.0.1.1.
            Assert.Equal("connect IkeV2 10.0.1.1", relaunched.Log().Single(l => l.StartsWith("connect")));
        }

        [Fact]
        public async Task AutoConnectsOnUntrustedWiFi()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            await h.Get<IAutoConnectSettings>().SetIsWiFiAutoConnectEnabled(true);
            Assert.DoesNotContain(h.Log(), l => l.StartsWith("connect"));

            // The test sets no trusted networks before the change to the "cafe" network, and still
            // expects a connection.
            await h.Publish(new WiFiChangedEvent("cafe"));

            await h.UntilConnected();
            Assert.Equal("Berlin", h.Get<ICurrentConnection>().ActiveInfo.DisplayName);
        }

        [Fact]
        public async Task KillSwitch_BlocksBeforeConnecting_FollowsTheSetting_AndStopsOnDisconnect()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            await h.Connect(DomainHarness.Vienna);
            await h.UntilConnected();

            await h.Get<IGeneralSettings>().SetIsKillSwitchEnabled(false);
            await h.Get<IVpn>().Disconnect();

            // The log is read from the first kill-switch line. Blocking comes before the connect,
            // and the two offs come from the setting change and then from the disconnect, both
            // before the tunnel goes down.
            Assert.Equal(new[] { "kill switch on", "connect IkeV2 10.0.3.1", "kill switch off", "kill switch off", "disconnect 10.0.3.1" },
                h.Log().SkipWhile(l => !l.StartsWith("kill switch")));
        }

        [Fact]
        public async Task ThreatBlock_SendsItsDnsServers_AndReconnectsWhenSwitchedOn()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            // Fires the short timers started at sign-in, so the loads they run are done before
            // connecting.
            h.RunTimers(TimeSpan.FromMilliseconds(10));
            await h.Connect(DomainHarness.Vienna);
            await h.UntilConnected();
            // With ThreatBlock off, the adapter receives DNS servers that have no primary address.
            Assert.False(h.IkeV2.LastDnsServers.PrimaryDns.HasValue);

            await h.Get<IGeneralSettings>().SetIsThreatBlockEnabled(true);

            // Switching ThreatBlock on while connected causes a second connect to the same server,
            // carrying the DNS server from the ThreatBlock configuration.
            Assert.Equal(2, h.Log().Count(l => l == "connect IkeV2 10.0.3.1"));
            Assert.Equal(IPAddress.Parse("10.9.9.9"), h.IkeV2.LastDnsServers.PrimaryDns.Value);
        }

        [Fact]
        public async Task KeepsSettingsPerUser()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            await h.Get<IGeneralSettings>().SetIsKillSwitchEnabled(false);
            await h.Get<IUser>().Logout();

            // A different user id gives a different stored identity. u2 is expected to see the
            // kill switch at its enabled value, while u1 gets its own disabled value back.
            h.Api.UserId = "u2";
            await h.SignIn();
            Assert.True(h.Published<IsKillSwitchEnabledChangedEvent>().Last().NewValue);
            await h.Get<IUser>().Logout();

            h.Api.UserId = "u1";
            await h.SignIn();
            Assert.False(h.Published<IsKillSwitchEnabledChangedEvent>().Last().NewValue);
        }

        [Fact]
        public async Task IpInsights_OnlyUnprotectedAreKept_AndRepublishedFromCacheAtLaunch()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            // Marking the insight as protected means the first load is fetched, as the log shows,
            // but never published.
            h.Api.IpInsight.IsProtected = true;
            h.RunTimers(TimeSpan.FromMilliseconds(10));
            Assert.Contains("ip insight", h.Log());
            Assert.Empty(h.Published<IpInsightsChangedEvent>());

            h.Api.IpInsight = new IpInsight { Ip = "198.51.100.8", Coordinates = DomainHarness.Prague };
            // A network change leads to a new load, which is due within one second.
            h.System.ChangeNetwork();
            h.RunTimers(TimeSpan.FromSeconds(1));
            // Single shows that only the unprotected insight was published online.
            Assert.Equal("198.51.100.8", h.Published<IpInsightsChangedOnlineEvent>().Single().NewValue.Ip);

            using var relaunched = await h.Relaunch();
            // After relaunch, the kept insight is published again from the cache as an offline
            // event.
            Assert.Equal("198.51.100.8", relaunched.Published<IpInsightsChangedOfflineEvent>().Single().NewValue.Ip);
        }

        [Fact]
        public async Task ChecksForUpdatesPeriodically_AnnouncesANewOneOnce_AndInstallsIt()
        {
            using var h = new DomainHarness();
            h.Api.RemoteSettings.AutoUpdatesEnabled = true;
            await h.SignIn();
            // The periodic check is scheduled every three hours once remote settings enable auto
            // updates.
            Assert.Equal(TimeSpan.FromHours(3), h.System.CheckInterval);

            h.System.AvailableUpdate = new UpdateInfo { Title = "2.0", Description = "Faster", AppVersionWhenGotUpdate = "1.0" };
            h.System.PeriodicCheck();
            // The second check finds the same update, and Single expects only one announcement.
            h.System.PeriodicCheck();
            Assert.False(h.Published<NewUpdateAvailableEvent>().Single().IsForceUpdate);

            await h.Get<IUpdates>().Update();
            Assert.Contains("install update", h.Log());
        }

        [Fact]
        public async Task PushNotifications_ListenForTheUsersDevice_AndAPushRefreshesTheData()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            var clientId = h.Published<UniqueUserAndDeviceIdChangedEvent>().Single().UserAndUniqueDeviceId;

            h.RunTimers(TimeSpan.FromMilliseconds(500));
            // Two passes are needed because a timer scheduled during the first pass only fires on
            // the next one.
            h.RunTimers(TimeSpan.FromMilliseconds(500));
            Assert.Contains($"listen {clientId}", h.Log());

            h.Api.Gateways = new List<Gateway> { DomainHarness.Sydney };
            // The same command a push would cause. The reload it sets up is due within 10 ms.
            await h.Publish(new ExpireDataCmd<List<Gateway>>());
            h.RunTimers(TimeSpan.FromMilliseconds(10));
            Assert.Equal(new[] { "Sydney" }, h.Published<GatewaysChangedEvent>().Last().GatewaysOrderedByName.Select(g => g.Name));
        }

        [Fact]
        public async Task NotifiesConnectedAndDisconnected_ButNotABriefReconnect()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            await h.Connect(DomainHarness.Vienna);
            await h.UntilConnected();
            await h.IkeV2.Disconnect();
            await DomainHarness.Until(() => h.Published<VpnStateChangedEvent>().Count(e => e.State == VpnState.Connected) == 2);

            await h.Get<IVpn>().Disconnect();

            var notices = h.Published<VpnStateNotifyEvent>().Select(n => n.VpnStateChangedEvent).ToList();
            // Only the first Connected and the final Disconnected are notified. The drop and
            // reconnect in between produce no notice.
            Assert.Equal(new[] { VpnState.Connected, VpnState.Disconnected }, notices.Select(n => n.State).ToArray());
            Assert.Equal("Vienna", notices.Last().VpnStateGatewayInfo.Value.DisplayName);
        }

        [Fact]
        public async Task AConnectionOfAnotherOsUser_OutlastsSignOut_AndIsPublishedAgainAtSignIn()
        {
            using var h = new DomainHarness();
            // A direct Login, without a cached gateway list.
            await h.Get<IUser>().Login("org", "u1@org.example", new SecureString());
            h.IkeV2.ConnectedByAnotherOsUser(new VpnStateGatewayInfo("10.0.3.1", "Vienna", 3, GatewayType.Shared, VpnTechnology.IkeV2, 1));
            await h.Get<IUser>().Logout();
            // Counts the state events so far, so the final assertion looks only at events
            // published after signing in again.
            var published = h.Published<VpnStateChangedEvent>().Count;

            await h.Get<IUser>().Login("org", "u1@org.example", new SecureString());

            // Signing out did not disconnect the other OS user's connection.
            Assert.DoesNotContain("disconnect 10.0.3.1", h.Log());
            Assert.Contains(h.Published<VpnStateChangedEvent>().Skip(published), e => e.State == VpnState.Connected);
        }

        [Fact]
        public async Task SignOut_DisconnectsAndForgetsTheUser()
        {
            using var h = new DomainHarness();
            await h.SignIn();
            await h.Connect(DomainHarness.Vienna);
            await h.UntilConnected();

            await h.Get<IUser>().Logout();

            Assert.Single(h.Published<UserLoggedOutEvent>());
            Assert.Contains("disconnect 10.0.3.1", h.Log());
            Assert.Contains("clear footprint", h.Log());
            // The last credentials event carries no credentials.
            Assert.False(h.Published<ServiceCredentialsChangedEvent>().Last().ServiceCredentials.HasValue);
            using var relaunched = await h.Relaunch();
            // The relaunched harness finds nothing to restore on the shared storage and reports
            // being logged out.
            Assert.Single(relaunched.Published<UserLoggedOutEvent>());
        }
    }
}
