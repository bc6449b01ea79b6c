/*
 * Runs HttpClientWorker against local servers: a test HTTP server for plain POST and GET and for a
 * 500 reply, and a hand-made TCP proxy that answers every request with a fixed body. The worker's
 * boolean argument decides whether a bearer token is added. The token test decodes the token and
 * recomputes its HMAC-SHA256 signature over the header and payload to prove its format.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class HttpTests
    {
        private readonly BaseGlobalSettings _settings = new BaseGlobalSettings();

        public HttpTests()
        {
            // The client id set here is the value the token payload must carry as clientID.
            _settings.SetMivabexId("client-42");
        }

        [Fact]
        public void PostAndGetReachTheServerWithBodyAndBearerTokenAndBringTheReplyBack()
        {
            using var server = new TestHttpServer(Encoding.UTF8.GetBytes("the reply"));
            var worker = new HttpClientWorker(server.Url + "api", @"{""request"":1}", TestLog.New(), _settings);

            // true adds the Authorization header. The server's fields are copied before the GET
            // overwrites them.
            worker.Post(out var posted, true, out var postStatus);
            var post = (server.Method, server.Body, server.Authorization);
            worker.Get(out var got, false, out var getStatus);

            Assert.Equal(("the reply", true), (posted, postStatus));
            Assert.Equal(("POST", @"{""request"":1}"), (post.Method, post.Body));
            Assert.StartsWith("Bearer ", post.Authorization);
            Assert.Equal(3, post.Authorization.Split('.').Length);
            Assert.Equal(("the reply", true), (got, getStatus));
            // With false the GET carries no Authorization header, so the server records null.
            Assert.Equal(("GET", null), (server.Method, server.Authorization));
        }

        [Fact]
        public async Task AnUnsuccessfulReplyGivesFalseOrFailsTheDownload()
        {
            using var server = new TestHttpServer(Encoding.UTF8.GetBytes("server error"), 500);
            var worker = new HttpClientWorker(server.Url, "{}", TestLog.New(), _settings);

            worker.Post(out var reply, false, out var status);
            worker.Get(out _, false, out var getStatus);

            // A 500 reply gives an empty string and a false status rather than an exception, while
            // the downloader throws WebException.
            Assert.Equal(("", false), (reply, status));
            Assert.False(getStatus);
            await Assert.ThrowsAsync<WebException>(() => new HttpDownloader(server.Url + "update.zip", System.IO.Path.GetTempFileName(), TestLog.New()).StartDownloadAsync());
        }

        [Fact]
        public void TheTokenIsAnHs256JwtForTheClientValidForThirtyMinutes()
        {
            var token = new HttpClientWorker("http://127.0.0.1/", "{}", TestLog.New(), _settings).XAuthJwtBearerTokenGenerator();

            var parts = token.Split('.');
            // Turns base64url back into Base64 by swapping - and _ back and padding to a multiple
            // of 4; for example, a 10-character part gets (4 - 10 % 4) % 4 = 2 '=' signs.
            string Decode(string part) => Encoding.UTF8.GetString(Convert.FromBase64String(part.Replace('-', '+').Replace('_', '/').PadRight(part.Length + (4 - part.Length % 4) % 4, '=')));
            var header = JObject.Parse(Decode(parts[0]));
            var payload = JObject.Parse(Decode(parts[1]));
            // Recomputes the signature with the same key string and encodes it as base64url
            // without padding, as JWT requires, so it can be compared with the third part.
            var signature = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes("JWT_SIGNING_KEY_PLACEHOLDER"))
                .ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]))).TrimEnd('=').Replace('/', '_').Replace('+', '-');
            Assert.Equal(("HS256", "JWT"), ((string)header["alg"], (string)header["typ"]));
            Assert.Equal(("integration", "client-42"), ((string)payload["access"], (string)payload["clientID"]));
            // exp minus iat is 1800 seconds, which is thirty minutes.
            Assert.Equal(1800, (long)payload["exp"] - (long)payload["iat"]);
            Assert.InRange((long)payload["iat"], DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
            Assert.Equal(signature, parts[2]);
        }

        [Fact]
        public void WithAProxyPostAndGetGoThroughIt()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The fake proxy keeps reading until it has the blank line that ends the headers plus
            // Content-Length bytes of body. It then answers with a 14-byte body and closes the
            // connection.
            Task.Run(() =>
            {
                while (true)
                {
                    using var client = proxy.AcceptTcpClient();
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    var request = "";
                    while (!request.Contains("\r\n\r\n") || request.Length < request.IndexOf("\r\n\r\n") + 4 + ContentLength(request))
                    {
                        request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer));
                    }

                    requests.Enqueue(request);
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 14\r\nConnection: close\r\n\r\nfrom the proxy"));
                }
            });
            // The target host sits under a reserved top-level domain that never resolves, so the
            // reply can only come from the proxy, which is given a user and a password.
            var worker = new HttpClientWorker("http://integrate.invalid/api", @"{""request"":1}", "127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port, "user", "secret", TestLog.New(), _settings);

            worker.Post(out var posted, true, out var postStatus);
            worker.Get(out var got, false, out var getStatus);
            proxy.Stop();

            Assert.Equal(("from the proxy", true), (posted, postStatus));
            Assert.Equal(("from the proxy", true), (got, getStatus));
            // Through a proxy, the request line carries the full absolute URL rather than only the
            // path.
            Assert.StartsWith("POST http://integrate.invalid/api HTTP/1.1", requests.First());
            Assert.EndsWith(@"{""request"":1}", requests.First());
            Assert.StartsWith("GET http://integrate.invalid/api HTTP/1.1", requests.Last());
        }

        private static int ContentLength(string request)
        {
            // "Content-Length: " is 16 characters long, so Substring(16) leaves just the number.
            // With no such header, the body length is 0.
            var header = request.Split("\r\n").FirstOrDefault(line => line.StartsWith("Content-Length: "));
            return header == null ? 0 : int.Parse(header.Substring(16));
        }
    }
}
