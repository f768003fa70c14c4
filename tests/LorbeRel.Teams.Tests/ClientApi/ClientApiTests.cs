/*
 * Tests the client SDK against local servers: token renewal under a non-Gregorian culture, mapping
 * of error responses to exception types, and a failure when a response body stalls. Most tests
 * build their client through CreateApi, which points both configured URLs at an ApiServer and
 * keeps tokens in a temporary file deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
        public async Task ExpiredToken_IsRenewedWithAGregorianExpiryInAnyCulture()
        {
            // Saved so finally can restore the thread's culture even when an assertion fails,
            // keeping the change out of later tests on the same thread.
            var previousCulture = CultureInfo.CurrentCulture;
            // A culture with another calendar: the requested expiry must still be a Gregorian date.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                // The fallback plays the API. The renew route returns new tokens, and a request
                // whose Authorization header ends in the Base64 of "token:token-2" gets
                // credentials. Anything else gets 401 with code 1001, so the first call with
                // token-1 is refused.
                using (var server = new ApiServer(r =>
                           r.Line == "POST /v1/tokens/renew" ? (200, @"{""token"": ""token-2"", ""renew_token"": ""renew-2""}")
                           : (r.Headers["Authorization"] ?? "").EndsWith(Convert.ToBase64String(Encoding.UTF8.GetBytes("token:token-2")))
                               ? (200, @"{""username"": ""vpn-user"", ""password"": ""secret""}")
                               : (401, @"{""errors"": {""code"": 1001, ""message"": ""Token expired""}}")))
                {
                    // A one-day refresh duration, so the renew request is expected to carry an
                    // expiry about 24 hours ahead.
                    var (api, storage) = CreateApi(server, TimeSpan.FromDays(1));
                    await storage.SetTokens(new Tokens { Token = "token-1", RefreshToken = "renew-1" });

                    await api.UsersManager.GetServicesCredentials();

                    var renew = server.Requests().Single(r => r.Line == "POST /v1/tokens/renew").Form;
                    // The fixed pattern with the invariant culture only yields a date near now
                    // when the client wrote a Gregorian year. The window of one hour either side
                    // of UtcNow plus 24 hours expects the value in UTC.
                    var expiresAt = DateTime.ParseExact(renew["renew_expires_at"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    Assert.InRange(expiresAt, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(25));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = previousCulture;
            }
        }

        /// <summary>
        /// Every request gets the same answer: a JSON error with an unrecognised code, or a
        /// non-JSON 502 page. The test checks that the exception subtype, status and raw body are
        /// kept.
        /// </summary>
        [Theory]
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
                // Also checks that the address was sent as the ip query parameter.
                Assert.Equal("10.0.0.1", server.Requests().Single().Query["ip"]);
            }
        }

        [Fact]
        public async Task ABodyThatStallsAfterTheHeaders_TimesOutAsANetworkError()
        {
            // A raw TCP listener instead of ApiServer, so the test controls exactly which bytes
            // reach the client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
                // Unlike CreateApi, this passes no refresh duration and 1 as the last argument,
                // and the client must fail within the 10-second wait below.
                var api = new ClientApiSdk(new Configuration("app-identity", url, url, null, 1), new DefaultTokensStorageExtension<Tokens>(new FileInfo(_tokensFile)));
                // Started before the connection is accepted; the task is kept and awaited later.
                var request = api.IpManager.GetIpInsights(IPAddress.Parse("10.0.0.1"));
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    // The headers promise 100 bytes of body but only one is sent and the
                    // connection stays open, so the client stalls reading the body rather than the
                    // headers.
                    var headers = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 100\r\n\r\n{");
                    await client.GetStream().WriteAsync(headers, 0, headers.Length);

                    // WhenAny returns the request task only if it finishes within 10 seconds, so a
                    // hang fails this assertion instead of blocking the test.
                    Assert.Same(request, await Task.WhenAny(request, Task.Delay(TimeSpan.FromSeconds(10))));
                    await Assert.ThrowsAsync<NetworkException>(() => request);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        private (ClientApiSdk, ITokensStorageExtension<Tokens>) CreateApi(ApiServer server, TimeSpan? refreshTokenDuration = null)
        {
            // Removes the temporary file so the storage starts with no tokens.
            File.Delete(_tokensFile);
            var storage = new DefaultTokensStorageExtension<Tokens>(new FileInfo(_tokensFile));
            var configuration = new Configuration("app-identity", server.Url, server.Url, refreshTokenDuration, 10);
            return (new ClientApiSdk(configuration, storage), storage);
        }
    }
}
