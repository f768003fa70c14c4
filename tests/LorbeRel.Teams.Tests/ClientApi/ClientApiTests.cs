using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Exceptions;
using DalnoTro.ClientApiSdk.Exceptions.Parsed;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Models;
using Xunit;
using ClientApiSdk = DalnoTro.ClientApiSdk.ClientApi;

namespace LorbeRel.Teams.Tests.ClientApi
{
    public class ClientApiTests : IDisposable
    {
        private readonly string _tokensFile = Path.GetTempFileName();

        public void Dispose() => File.Delete(_tokensFile);

        [Fact]
        public async Task GetWithStoredTokens_SendsAuthorizationAndIdentity_ReadsSnakeCaseModel()
        {
            using (var server = new ApiServer(r => (200, @"{""id"": 4, ""identifier"": ""de"", ""created_at"": ""2024-05-06T07:08:09Z"", ""parent_id"": 2,
                ""technologies"": [
                    {""identifier"": ""openvpn_udp"", ""hostname"": ""de1.example"", ""ips"": [{""address"": ""10.1.2.3"", ""location"": {""latitude"": 52.5, ""longitude"": 13.4}}]},
                    {""identifier"": ""some_new_protocol"", ""ips"": [{""address"": ""10.1.2.4"", ""location"": {""latitude"": 52.5}}]}]}")))
            {
                var (api, storage) = CreateApi(server);
                await storage.SetTokens(new Tokens { Token = "token-1", RefreshToken = "renew-1" });

                var bundle = await api.ServerBundlesManager.GetRecommendedBundle(new[] { VpnProtocol.OpenvpnTcp, VpnProtocol.Ikev2Ipsec });

                var request = server.Requests().Single();
                Assert.Equal("GET /v1/users/current/servers/bundles/recommendations", request.Line);
                Assert.Equal(new[] { "openvpn_tcp", "ikev2_ipsec" }, request.Query.GetValues("filters[technology.identifier][]"));
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("token:token-1")), request.Headers["Authorization"]);
                Assert.Equal("app-identity", request.Headers["X-Identity"]);

                Assert.Equal(4, bundle.Id);
                Assert.Equal(2, bundle.ParentId);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), bundle.CreatedAt);
                Assert.Equal((VpnProtocol.OpenvpnUdp, VpnProtocol.Unknown), (bundle.Technologies[0].Identifier, bundle.Technologies[1].Identifier));
                Assert.Equal("de1.example", bundle.Technologies[0].Hostname);
                var location = bundle.Technologies[0].Ips.Single().Location.LocationParsed.Value;
                Assert.Equal((52.5, 13.4), (location.Latitude, location.Longitude));
                Assert.False(bundle.Technologies[1].Ips.Single().Location.LocationParsed.HasValue);
            }
        }

        [Fact]
        public async Task ExpiredToken_IsRenewedOnceAndTheRequestResent()
        {
            var previousCulture = CultureInfo.CurrentCulture;
            // A culture with another calendar: the requested expiry must still be a Gregorian date.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                using (var server = new ApiServer(r =>
                           r.Line == "POST /v1/tokens/renew" ? (200, @"{""token"": ""token-2"", ""renew_token"": ""renew-2""}")
                           : (r.Headers["Authorization"] ?? "").EndsWith(Convert.ToBase64String(Encoding.UTF8.GetBytes("token:token-2")))
                               ? (200, @"{""username"": ""vpn-user"", ""password"": ""secret""}")
                               : (401, @"{""errors"": {""code"": 1001, ""message"": ""Token expired""}}")))
                {
                    var (api, storage) = CreateApi(server, TimeSpan.FromDays(1));
                    await storage.SetTokens(new Tokens { Token = "token-1", RefreshToken = "renew-1" });

                    var credentials = await api.UsersManager.GetServicesCredentials();

                    Assert.Equal(("vpn-user", "secret"), (credentials.Username, credentials.Password));
                    Assert.Equal(new[] { "GET /v1/users/current/services/credentials", "POST /v1/tokens/renew", "GET /v1/users/current/services/credentials" },
                        server.Requests().Select(r => r.Line));
                    var renew = server.Requests()[1].Form;
                    Assert.Equal("renew-1", renew["renew_token"]);
                    var expiresAt = DateTime.ParseExact(renew["renew_expires_at"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    Assert.InRange(expiresAt, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(25));
                    Assert.Equal("token-2", (await storage.GetTokens()).Value.Token);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = previousCulture;
            }
        }

        [Theory]
        [InlineData(400, @"{""errors"": {""code"": 1008, ""message"": ""Invalid IP""}}", typeof(InvalidIpAddressException))]
        [InlineData(400, @"{""errors"": {""code"": 4242, ""message"": ""Something new""}}", typeof(UnknownCodeException))]
        [InlineData(502, "<html>Bad Gateway</html>", typeof(InternalServerException))]
        public async Task ErrorBody_MapsToItsException(int status, string body, Type expected)
        {
            using (var server = new ApiServer(r => (status, body)))
            {
                var (api, _) = CreateApi(server);

                var thrown = await Assert.ThrowsAnyAsync<HttpResponseException>(() => api.IpManager.GetIpInsights(IPAddress.Parse("10.0.0.1")));

                Assert.IsType(expected, thrown);
                Assert.Equal((HttpStatusCode)status, thrown.HttpStatusCode);
                Assert.Equal(body, thrown.HttpResponseBody);
                Assert.Equal("10.0.0.1", server.Requests().Single().Query["ip"]);
            }
        }

        private (ClientApiSdk, ITokensStorageExtension<Tokens>) CreateApi(ApiServer server, TimeSpan? refreshTokenDuration = null)
        {
            File.Delete(_tokensFile);
            var storage = new DefaultTokensStorageExtension<Tokens>(new FileInfo(_tokensFile));
            var configuration = new Configuration("app-identity", server.Url, server.Url, refreshTokenDuration, 10);
            return (new ClientApiSdk(configuration, storage), storage);
        }
    }
}
