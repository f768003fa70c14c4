/*
 * Runs a local HTTP server for tests. The constructor picks a port, starts an HttpListener and
 * launches a background loop. The loop reads each request into an ApiRequest, records it, and
 * answers from the route table, then the fallback, then a default 404. Tests register answers with
 * On before calling the client, then inspect what was sent through Requests. The route table and
 * the request log are each locked because the loop runs on another thread. Dispose closes the
 * listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LorbeRel.Teams.Tests
{
    internal sealed class ApiRequest
    {
        /// <summary>
        /// Method and absolute path joined by one space, e.g. "POST /v1/tokens/renew". It is the
        /// route table key, so the query string plays no part in matching.
        /// </summary>
        public string Line;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        /// <summary>
        /// The body split on '&amp;' and then '=', with both sides URL-decoded; an empty body gives
        /// an empty dictionary.
        /// </summary>
        public Dictionary<string, string> Form;
    }

    /// <summary>
    /// The web API on 127.0.0.1: answers "METHOD /path" with what the test set for it, or else
    /// with the fallback, with an Expires header on each answer; with no fallback, anything else
    /// gets a 404 carrying an error code (not retried).
    /// </summary>
    internal sealed class ApiServer : IDisposable
    {
        public static readonly DateTime Expires = new DateTime(2031, 2, 3, 4, 5, 6, DateTimeKind.Utc);
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<ApiRequest, (int, string)>> _routes = new Dictionary<string, Func<ApiRequest, (int, string)>>();
        private readonly List<ApiRequest> _requests = new List<ApiRequest>();

        private readonly Func<ApiRequest, (int, string)> _fallback;

        public ApiServer(Func<ApiRequest, (int, string)> fallback = null)
        {
            _fallback = fallback;
            Url = $"http://127.0.0.1:{FreePort()}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            // The serving loop runs on a pool thread, so the constructor returns once the listener
            // has started and requests can be sent straight away.
            Task.Run(Serve);
        }

        public string Url { get; }

        public ApiServer On(string line, int status, string body) => On(line, _ => (status, body));

        public ApiServer On(string line, Func<ApiRequest, (int, string)> answer)
        {
            // A later On for the same line replaces the earlier answer; returning this lets
            // registrations be chained.
            lock (_routes) _routes[line] = answer;
            return this;
        }

        public List<ApiRequest> Requests(string line = null)
        {
            // Returns a copy taken under the lock, so the caller can enumerate it while the loop
            // keeps adding; with no line given, every recorded request is included.
            lock (_requests) return _requests.Where(r => line == null || r.Line == line).ToList();
        }

        public void Dispose() => _listener.Close();

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port, which is read back and released so
            // the HttpListener can bind it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContextAsync throw, and that is how the
                // loop ends.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                var request = new ApiRequest
                {
                    Line = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath,
                    Query = context.Request.QueryString,
                    Headers = context.Request.Headers,
                    Form = body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
                        .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]))
                };
                // Recorded before an answer is chosen, so requests that end in the default 404 are
                // still visible to tests.
                lock (_requests) _requests.Add(request);

                Func<ApiRequest, (int, string)> answer;
                lock (_routes) _routes.TryGetValue(request.Line, out answer);
                // A route wins over the fallback. If neither exists, answer stays null, the
                // null-conditional call yields null and the default 404 tuple is used.
                answer = answer ?? _fallback;
                var (status, responseBody) = answer?.Invoke(request) ?? (404, @"{""errors"": {""code"": 404404, ""message"": ""No such route""}}");
                var bytes = Encoding.UTF8.GetBytes(responseBody);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                // Written in the RFC 1123 "r" format used for HTTP dates.
                context.Response.Headers["Expires"] = Expires.ToString("r");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
