/*
 * Tests the B2B API clients and the user flows built on them against the harness's fake HTTP
 * server. Each test sets answers with On, either a fixed status and body or a function of the
 * request, runs a client or IUser call, then reads the recorded requests, the repository and the
 * published events. Signed-in tests write tokens straight into the current-user repository, and
 * those tokens are sent as Basic authorization. Events that are published after the awaited call
 * returns are waited for with Eventually.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using DalnoTro.Utils;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.Exceptions.RemoteError;
using LorbeRel.Teams.Domain.Mfa;
using LorbeRel.Teams.Domain.Organizations;
using LorbeRel.Teams.Domain.Repository;
using LorbeRel.Teams.Domain.User;
using LorbeRel.Teams.Domain.User.Events;
using LorbeRel.Teams.Domain.User.Models;
using Xunit;

namespace LorbeRel.Teams.Tests.Infrastructure
{
    /// <summary>
    /// In one collection with the other harness tests: each harness has its own LiteDB file, but
    /// LiteDB's global mapper, which the repository configures, is not safe for first use from
    /// parallel threads (the app has one repository, whose calls run one at a time).
    /// </summary>
    [Collection("LiteDB")]
    public class B2BApiTests : IDisposable
    {
        /// <summary>
        /// Token response body shared by the sign-in tests.
        /// </summary>
        private const string Tokens = @"{""token"": ""token-1"", ""renew_token"": ""renew-1""}";
        /// <summary>
        /// xunit creates a new instance for each test, so every test gets a fresh harness and
        /// server, disposed in Dispose.
        /// </summary>
        private readonly InfrastructureHarness _h = new InfrastructureHarness();

        public void Dispose() => _h.Dispose();

        [Fact]
        public async Task SignInMethods_OfTheOrganization_WithoutTheUnknownOne()
        {
            // The fourth method is one the client does not know.
            _h.Server.On("GET /v1/authentication-methods", 200,
                @"[{""method"": ""email_password""}, {""method"": ""google""}, {""method"": ""smoke_signals""}, {""method"": ""azure_ad""}, {""method"": ""okta""}]");

            var methods = await _h.Get<IOrganizations>().GetAuthenticationMethods("acme");

            // The unknown method is dropped and the others keep the server's order.
            Assert.Equal(new List<AuthenticationMethodType> { AuthenticationMethodType.EmailPassword, AuthenticationMethodType.Google, AuthenticationMethodType.AzureAd, AuthenticationMethodType.Okta }, methods);
            // The organization goes in the query string.
            Assert.Equal("acme", _h.Server.Requests().Single().Query["organization"]);
        }

        [Fact]
        public async Task PasswordSignIn_StoresTheTokens_AndLoadsTheUserWithThem()
        {
            await _h.Start();
            ServeUser();
            _h.Server.On("POST /v1/tokens", 200, Tokens);

            await _h.Get<IUser>().Login("acme", "ann@acme.example", Secure("pa55"));

            var signIn = _h.Server.Requests("POST /v1/tokens").Single();
            // The organization, email and password are sent as form fields, and the password is
            // read out of its SecureString.
            Assert.Equal(("acme", "ann@acme.example", "pa55"), (signIn.Form["organization"], signIn.Form["email"], signIn.Form["password"]));
            var deviceId = (await _h.Get<ICurrentUserStateRepository>().Get<DeviceInfo>()).Value.DeviceId;
            // The request carries the device identifier kept in the repository.
            Assert.Equal(deviceId.ToString(), signIn.Headers["X-Device-Identifier"]);
            var stored = (await _h.Get<ICurrentUserStateRepository>().Get<B2BTokens>()).Value;
            Assert.Equal(("token-1", "renew-1"), ((string)stored.Token, (string)stored.RefreshToken));
            // Every request other than the sign-in itself uses the new token.
            Assert.All(_h.Server.Requests().Where(r => r.Line != "POST /v1/tokens"), r => Assert.Equal(Basic("token-1"), r.Headers["Authorization"]));
            Assert.Equal("ann-1", _h.Published<UserInfoChangedEvent>().Single().UserInfo.Identifier);
            // Each user load publishes one event per piece of data, read from the answers set in
            // ServeUser.
            Assert.Equal(("vpn-ann", "vpn-secret"), ((string)_h.Published<ServiceCredentialsChangedEvent>().Single().ServiceCredentials.Value.Username,
                (string)_h.Published<ServiceCredentialsChangedEvent>().Single().ServiceCredentials.Value.Password));
            Assert.True(_h.Published<UserRemoteSettingsChangedEvent>().Single().UserRemoteSettings.ForceMfa);
            Assert.True(_h.Published<UserServicesChangedEvent>().Single().IsVpnServiceActive);
            Assert.Equal("acme", _h.Published<UserLoggedInEvent>().Single().OrganizationId);
        }

        [Fact]
        public async Task TwoFactorRequired_RaisesMustEnterMfaWithItsToken_ThenTheCodeSignsIn()
        {
            await _h.Start();
            ServeUser();
            // The sign-in succeeds only when the form carries a code; otherwise it asks for a
            // second factor and returns its token.
            _h.Server.On("POST /v1/tokens", r => r.Form.ContainsKey("code")
                ? (200, Tokens)
                : (401, @"{""errors"": {""code"": 1040, ""message"": ""Two factor required"", ""2fa_token"": ""mfa-1""}}"));
            // SMS is disabled and the third method is unknown, so only TOTP should be offered.
            _h.Server.On("GET /v1/2fa/configuration/mfa-1", 200,
                @"[{""method"": ""totp"", ""enabled"": true}, {""method"": ""sms"", ""enabled"": false}, {""method"": ""carrier_pigeon"", ""enabled"": true}]");
            var user = _h.Get<IUser>();

            var thrown = await Assert.ThrowsAsync<MustEnterMfaException>(() => user.Login("acme", "ann@acme.example", Secure("pa55")));

            Assert.Equal(("mfa-1", 1040), (thrown.MfaToken, thrown.ErrorCode));
            // No tokens are stored while the second factor is still missing.
            Assert.False(await _h.Get<ICurrentUserStateRepository>().Exists<B2BTokens>());
            // The command is published after Login has already thrown, so the test polls for it.
            await Eventually(() => _h.Published<MustEnterMfaCmd>().Any());
            Assert.Equal(new List<MfaType> { MfaType.Totp }, _h.Published<MustEnterMfaCmd>().Single().SupportedMfaList.Select(m => m.Method));

            // The second step posts the MFA token, the code and the method to the same tokens
            // endpoint.
            await user.LoginMfa("acme", "123456", MfaType.Totp);

            var code = _h.Server.Requests("POST /v1/tokens").Last().Form;
            Assert.Equal(("mfa-1", "123456", "totp"), (code["2fa_token"], code["code"], code["method"]));
            Assert.True(await _h.Get<ICurrentUserStateRepository>().Exists<B2BTokens>());
        }

        [Theory]
        [InlineData(1002, typeof(DefaultRemoteException))]
        [InlineData(301016, typeof(InvalidPhoneNumberException))]
        [InlineData(1008, typeof(InvalidMultiFactorTokenException))]
        public async Task B2BErrorCode_BecomesItsRemoteError(int code, Type expected)
        {
            // Every row gets the same 400 body with its own code and a field entry.
            _h.Server.On("POST /v1/tokens", 400, $@"{{""errors"": {{""code"": {code}, ""message"": ""Refused"", ""field"": ""email""}}}}");

            var thrown = await Assert.ThrowsAnyAsync<RemoteErrorException>(() => _h.Get<IB2BAuthenticationApi>().Login("acme", "ann@acme.example", Secure("pa55")));

            Assert.IsType(expected, thrown);
            // The status, the code and the additional info all reach the exception.
            Assert.Equal((400, code, "email"), (thrown.ResponseCode, thrown.ErrorCode, thrown.AdditionalInfo["field"]));
        }

        [Fact]
        public async Task Gateways_ComeBackAsSharedAndPrivate_WithIkeV2AndOpenVpnServers()
        {
            await SignedIn();
            // Germany offers IKEv2, OpenVPN UDP and one other technology, France offers only that
            // other technology, and Office offers OpenVPN TCP with one address that is not an IP.
            _h.Server.On("GET /v1/users/current/servers/bundles", 200, @"[
                {""identifier"": ""shared"", ""bundles"": [{""identifier"": ""countries"", ""bundles"": [
                    {""id"": 7, ""identifier"": ""de"", ""name"": ""Germany"", ""type"": ""connection"", ""technologies"": [
                        {""identifier"": ""ikev2_ipsec"", ""ips"": [{""address"": ""10.0.7.1"", ""location"": {""latitude"": 52.5, ""longitude"": 13.4}}]},
                        {""identifier"": ""openvpn_udp"", ""ips"": [{""address"": ""10.0.7.2""}]},
                        {""identifier"": ""nordlynx"", ""ips"": [{""address"": ""10.0.7.3""}]}]},
                    {""id"": 8, ""identifier"": ""fr"", ""name"": ""France"", ""type"": ""connection"", ""technologies"": [
                        {""identifier"": ""nordlynx"", ""ips"": [{""address"": ""10.0.8.1""}]}]}]}]},
                {""identifier"": ""team-9"", ""bundles"": [{""identifier"": ""private"", ""bundles"": [
                    {""id"": 9, ""identifier"": ""office"", ""name"": ""Office"", ""type"": ""connection"", ""technologies"": [
                        {""identifier"": ""openvpn_tcp"", ""ips"": [{""address"": ""10.0.9.1""}, {""address"": ""not-an-ip""}]}]}]}]}]");

            var gateways = await _h.Get<IB2BGatewaysApi>().Get(new GeoCoordinate(50.08, 14.44));

            var query = _h.Server.Requests("GET /v1/users/current/servers/bundles").Single().Query;
            // The location goes in the query string as latitude and longitude.
            Assert.Equal(("50.08", "14.44"), (query["latitude"], query["longitude"]));
            // The expiry comes from the response, taken from the fake server's ApiServer.Expires.
            Assert.Equal(ApiServer.Expires, gateways.ExpiresAt);
            // France drops out because none of its technologies is usable, and the bundle group
            // decides whether a gateway is shared or private.
            Assert.Equal(new[] { (7, GatewayType.Shared, "Germany"), (9, GatewayType.Private, "Office") }, gateways.Data.Select(g => (g.Id, g.Type, g.Name)));
            // The unknown technology is dropped, leaving IKEv2 and OpenVPN UDP in the order given.
            Assert.Equal(new[] { ("10.0.7.1", VpnTechnology.IkeV2), ("10.0.7.2", VpnTechnology.OpenUdp) }, gateways.Data[0].Servers.Select(s => (s.Ip.ToString(), s.Technology)));
            // The location of the first server is read from its address entry.
            Assert.Equal((52.5, 13.4), (gateways.Data[0].Servers.First().GeoCoordinate.Value.Latitude, gateways.Data[0].Servers.First().GeoCoordinate.Value.Longitude));
            // The address that is not an IP is skipped.
            Assert.Equal(new[] { ("10.0.9.1", VpnTechnology.OpenTcp) }, gateways.Data[1].Servers.Select(s => (s.Ip.ToString(), s.Technology)));
        }

        [Fact]
        public async Task SignOut_InvalidatesAndDeletesTheTokens_AndTheDomainLogsOut()
        {
            await SignedIn();
            _h.Server.On("DELETE /v1/tokens", 200, "");

            await _h.Get<IUser>().Logout();

            // Signing out sends the old token with the delete request.
            Assert.Equal(Basic("token-1"), _h.Server.Requests("DELETE /v1/tokens").Single().Headers["Authorization"]);
            Assert.False(await _h.Get<ICurrentUserStateRepository>().Exists<B2BTokens>());
            Assert.Single(_h.Published<TokensDeletedEvent>());
            Assert.Single(_h.Published<UserLoggedOutEvent>());
        }

        [Fact]
        public async Task Unauthorized_RenewsTheTokensAndResends()
        {
            await SignedIn();
            _h.Server.On("POST /v1/tokens/renew", 200, @"{""token"": ""token-2"", ""renew_token"": ""renew-2""}");
            // Any token other than token-2 gets 401, so the result proves a renew and a resend
            // took place.
            _h.Server.On("GET /v1/users/current/settings", r => r.Headers["Authorization"] == Basic("token-2")
                ? (200, @"{""force_threat_block"": true}")
                : (401, @"{""errors"": {""code"": 401, ""message"": ""Token expired""}}"));

            var settings = await _h.Get<IB2BUserApi>().GetUserRemoteSettings();

            Assert.True(settings.Data.ForceThreatBlock);
            // The renew request sends the stored renew token.
            Assert.Equal("renew-1", _h.Server.Requests("POST /v1/tokens/renew").Single().Form["renew_token"]);
            // The renewed token replaces the stored one.
            Assert.Equal("token-2", (string)(await _h.Get<ICurrentUserStateRepository>().Get<B2BTokens>()).Value.Token);
        }

        [Fact]
        public async Task RefusedRenewToken_DeletesTheTokens_AndTheDomainLogsOut()
        {
            await SignedIn();
            _h.Server.On("POST /v1/tokens/renew", 400, @"{""errors"": {""code"": 1003, ""message"": ""Invalid renew token""}}");
            // The first call gets 401, which starts a renew that is then refused.
            _h.Server.On("GET /v1/users/current/settings", 401, @"{""errors"": {""code"": 401, ""message"": ""Token expired""}}");

            // The refused renew reaches the caller as its own exception type.
            await Assert.ThrowsAsync<InvalidRenewTokenException>(() => _h.Get<IB2BUserApi>().GetUserRemoteSettings());

            // Logout follows from the deleted tokens and is published later, so the test polls for
            // it.
            await Eventually(() => _h.Published<UserLoggedOutEvent>().Any());
            Assert.False(await _h.Get<ICurrentUserStateRepository>().Exists<B2BTokens>());
            Assert.Single(_h.Published<TokensDeletedEvent>());
        }

        [Fact]
        public async Task MfaSetupBeforeASession_UsesTheSetupTokenUntilVerified()
        {
            // No tokens are ever issued: sign-in asks for 2FA setup, and the TOTP calls must make
            // do with the setup token.
            _h.Server
                .On("POST /v1/tokens", 403, @"{""errors"": {""code"": 1042, ""message"": ""Set up 2FA"", ""2fa_setup_token"": ""setup-1""}}")
                .On("POST /v1/2fa/totp", 200, @"{""secret"": ""JBSWY3DP""}")
                .On("POST /v1/2fa/totp/verify", 200, @"[""rc-1"", ""rc-2""]");
            var userApi = _h.Get<IB2BUserApi>();

            var thrown = await Assert.ThrowsAsync<MustSetupMfaException>(() => _h.Get<IUser>().Login("acme", "ann@acme.example", Secure("pa55")));
            var secret = await userApi.GetTotpSecret();
            var recoveryCodes = await userApi.VerifyTotp(secret, "123456");
            // A second secret request, made after verification, shows whether the setup token is
            // still sent.
            await userApi.GetTotpSecret();

            Assert.Equal(("setup-1", "JBSWY3DP"), (thrown.MfaSetupToken, secret));
            Assert.Equal(new[] { "rc-1", "rc-2" }, recoveryCodes);
            var verify = _h.Server.Requests("POST /v1/2fa/totp/verify").Single().Form;
            // Verification sends the setup token, the secret and the code.
            Assert.Equal(("setup-1", "JBSWY3DP", "123456"), (verify["2fa_setup_token"], verify["secret"], verify["code"]));
            // The setup token is sent only before verification.
            Assert.Equal(new[] { true, false }, _h.Server.Requests("POST /v1/2fa/totp").Select(r => r.Form.ContainsKey("2fa_setup_token")));
        }

        [Fact]
        public async Task IpInsightAndThreatBlockDns_AreRead()
        {
            await SignedIn();
            _h.Server
                .On("GET /v1/users/current/insights", 200, @"{""ip"": ""203.0.113.5"", ""country_code"": ""CZ"", ""protected"": true, ""latitude"": 50.1, ""longitude"": 14.4}")
                .On("GET /v1/users/current/dns-servers", 200, @"{""primary_dns"": ""10.0.0.53""}");
            var ipApi = _h.Get<IB2BIpApi>();

            var insight = await ipApi.GetIpInsight();
            var threatBlock = await ipApi.GetThreatBlockDns();

            Assert.Equal(("203.0.113.5", "CZ", true), (insight.Ip, insight.CountryCode, insight.IsProtected));
            Assert.Equal((50.1, 14.4), (insight.Coordinates.Value.Latitude, insight.Coordinates.Value.Longitude));
            Assert.Equal(IPAddress.Parse("10.0.0.53"), threatBlock.Data.DnsServers.PrimaryDns.Value);
            // A secondary DNS missing from the response stays empty.
            Assert.False(threatBlock.Data.DnsServers.SecondaryDns.HasValue);
            Assert.Equal(ApiServer.Expires, threatBlock.ExpiresAt);
        }

        [Fact]
        public async Task ConnectionInfo_IsSent()
        {
            await SignedIn();
            _h.Server.On("POST /v1/connections", 200, "");

            // The arguments are device id, device name, technology, server IP and private IP.
            await _h.Get<IB2BConnectionsApi>().SendConnectionInfo(new ConnectionInfo("device-1", "DESK-1", VpnTechnology.OpenUdp, "10.0.7.2", IPAddress.Parse("172.16.0.9")));

            var form = _h.Server.Requests("POST /v1/connections").Single().Form;
            // The technology is sent with a hyphen, unlike the underscore form used for gateway
            // technologies.
            Assert.Equal(("10.0.7.2", "172.16.0.9", "openvpn-udp", "DESK-1", "device-1"),
                (form["server_ip"], form["private_ip"], form["protocol"], form["device_name"], form["device_identifier"]));
        }

        private async Task SignedIn()
        {
            // Resolves the user service before the tokens are stored; its return value is not
            // used.
            _h.Get<IUser>();
            // Stores tokens as if a sign-in had happened, without calling the tokens endpoint.
            await _h.Get<ICurrentUserStateRepository>().UpdateSingle(new B2BTokens { Token = "token-1", RefreshToken = "renew-1" }.ToOption());
        }

        /// <summary>
        /// Answers the four user requests that a sign-in loads: user, VPN credentials, settings and
        /// services.
        /// </summary>
        private void ServeUser()
        {
            _h.Server
                .On("GET /v1/users/current", 200, @"{""identifier"": ""ann-1"", ""email"": ""ann@acme.example""}")
                .On("GET /v1/users/current/services/credentials", 200, @"{""username"": ""vpn-ann"", ""password"": ""vpn-secret""}")
                .On("GET /v1/users/current/settings", 200, @"{""force_mfa"": true}")
                .On("GET /v1/users/current/services", 200, @"[{""expires_at"": ""2030-01-01 00:00:00"", ""service"": {""identifier"": ""vpn""}}]");
        }

        /// <summary>
        /// The header the server expects: "token:" plus the token, UTF-8 bytes in Base64, after
        /// "Basic ".
        /// </summary>
        private static string Basic(string token) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("token:" + token));

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            // Copies the text one character at a time, which is how SecureString is filled.
            text.ToList().ForEach(secure.AppendChar);
            return secure;
        }

        /// <summary>
        /// Polls the condition every 50 ms, up to 100 times (about five seconds), then asserts it
        /// once more so that a timeout fails the test.
        /// </summary>
        internal static async Task Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }
    }
}
