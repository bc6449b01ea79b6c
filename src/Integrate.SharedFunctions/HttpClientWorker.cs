/*
 * Sends one JSON POST or one GET to a URL fixed at construction and reports the outcome through
 * out parameters rather than a return value. Each call builds a new HttpClient, routed through
 * ProxyHandler when a proxy URL was given. When asked, the call adds a Bearer token from
 * XAuthJwtBearerTokenGenerator, an HS256 JWT valid for 30 minutes. The public calls block the
 * calling thread until the response body has been read. The private async variants send without a
 * token and always return false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace Integrate.SharedFunctions
{
    public class HttpClientWorker
    {
        private readonly Log _runningLog;

        /// <summary>
        /// Supplies the client id that goes into the JWT payload.
        /// </summary>
        private readonly BaseGlobalSettings _globalSettings;
        
        /// <summary>
        /// Target URL and request body used by every call on this instance; GET requests do not use
        /// the body.
        /// </summary>
        private readonly string _globalUrl;
        private readonly string _globalJson;

        /// <summary>
        /// These proxy fields stay null or zero when the shorter constructor is used. A null proxy
        /// URL is what makes Post and Get build a client without a proxy.
        /// </summary>
        private readonly string _globalProxyUrl;
        private readonly int _globalProxyPort;
        private readonly string _globalProxyUserName;
        private readonly string _globalProxyPassword;

        /// <summary>
        /// The HMAC-SHA256 signing key is the UTF-8 bytes of this constant, so a token verifies
        /// only against the same key text.
        /// </summary>
        private const string _keyString = "JWT_SIGNING_KEY_PLACEHOLDER";



        public HttpClientWorker(string url, string json, Log log, BaseGlobalSettings globalSettings)
        {
            _runningLog = log;
            _globalSettings = globalSettings;
            _globalUrl = url;
            _globalJson = json;
        }
        

        public HttpClientWorker(string url, string json, string proxyUrl, int proxyPort, string proxyUserName, string proxyPassword, Log log, BaseGlobalSettings globalSettings)
        {
            _globalUrl = url;
            _globalJson = json;
            _globalProxyUrl = proxyUrl;
            _globalProxyPort = proxyPort;
            _globalProxyUserName = proxyUserName;
            _globalProxyPassword = proxyPassword;
            _runningLog = log;
            _globalSettings = globalSettings;
        }
        /// <summary>
        /// Sets status to true only for a 2xx response whose body was read. A non-2xx response is
        /// logged, with its body written only at debug level. Any exception is logged too; one from
        /// PostAsync arrives wrapped in an AggregateException because of .Result. In both failure
        /// cases status stays false and responseString stays empty.
        /// </summary>
        public void Post(out string responseString, bool jwt, out bool status)
        {
            responseString = "";
            status = false;
            // The using block disposes the client at the end of the call, and with it the proxy
            // handler the client was given.
            using(HttpClient client = _globalProxyUrl == null ? new HttpClient() : new HttpClient(ProxyHandler()))
            {
                try{
                    if(jwt) {
                    // The token is made fresh on every call, so its 30 minutes start at this
                    // request.
                    client.DefaultRequestHeaders.Authorization= new AuthenticationHeaderValue("Bearer", XAuthJwtBearerTokenGenerator());
                    }
                    
                    StringContent postContent = new StringContent(_globalJson, Encoding.UTF8, "application/json");
                    // .Result blocks until the response headers and the buffered content have
                    // arrived.
                    HttpResponseMessage response = client.PostAsync(_globalUrl, postContent).Result;
                    if (response.IsSuccessStatusCode) {
                            Task<string> res = response.Content.ReadAsStringAsync();
                            // The empty loop holds the thread until the body read finishes.
                            while (!res.IsCompleted) { }
                            if (res.IsCompleted) {
                                responseString = res.Result;
                                status = true;
                                return;
                            }
                            status = false;
                            _runningLog.LogMessage("Post", $"[Thread id: {Thread.CurrentThread.Name}] POST response from {_globalUrl} Status is: false, reason: {responseString}");
                        } else
                        {
                            _runningLog.LogMessage("Post", $"[Thread id: {Thread.CurrentThread.Name}] POST response from {_globalUrl} received an unsuccessful response.");
                            _runningLog.DebugLogMessage("Post", $"[Thread id: {Thread.CurrentThread.Name}] POST response: {response.Content.ReadAsStringAsync().Result}");
                        }

                }catch(Exception e){
                    status = false;
                    _runningLog.LogError("Post", $"[Thread id: {Thread.CurrentThread.Name}] Exception thrown: {e}");
                }
            }
        }

        /// <summary>
        /// Unlike Post, status mirrors IsSuccessStatusCode, and responseString holds the body even
        /// for a non-2xx response; a 404 page, for example, comes back with status false. Nothing
        /// is caught here, so a network failure reaches the caller when task.Result throws an
        /// AggregateException.
        /// </summary>
        public void Get(out string responseString, bool jwt, out bool status)
        {
            responseString = "";
            status = false;
            using HttpClient _client = _globalProxyUrl == null ? new HttpClient() : new HttpClient(ProxyHandler());
            // The client declared above is disposed when Get returns. When requested, the token is
            // made per call, as in Post.
            if(jwt) {
                    _client.DefaultRequestHeaders.Authorization= new AuthenticationHeaderValue("Bearer", XAuthJwtBearerTokenGenerator());
            }
            Task<HttpResponseMessage> task = _client.GetAsync(_globalUrl);
            // The loop waits until the request task finishes, whether it succeeded or faulted.
            while (!task.IsCompleted){}

            if (task.IsCompleted)
            {
                _runningLog.LogMessage("Get", $"[Thread id: {Thread.CurrentThread.Name}] GET response from {_globalUrl} Received!");
                Task<string> result = task.Result.Content.ReadAsStringAsync();
                while (!result.IsCompleted) { }
                if (result.IsCompleted)
                {
                    responseString = result.Result;
                    status = task.Result.IsSuccessStatusCode;
                    return;
                }

                status = false;
                _runningLog.LogMessage("Get", $"[Thread id: {Thread.CurrentThread.Name}]  GET response from {_globalUrl} status is: false");
                return;
            }
            
            _runningLog.LogMessage("Get", $"[Thread id: {Thread.CurrentThread.Name}]  GET response from: {_globalUrl} is BAD?");
        }
    
        /// <summary>
        /// Builds a compact JWT by hand. The header and payload JSON are each base64 encoded,
        /// joined with a dot and stripped of '=' padding. An HMAC-SHA256 of that text is appended
        /// as the third part. Finally '/' becomes '_' and '+' becomes '-' across the whole token.
        /// For example, when now is 1000 seconds, iat is 1000 and exp is 1000 + 1800 = 2800.
        /// </summary>
        public string XAuthJwtBearerTokenGenerator()
        {
            
        
            byte[] symmetricKey = Encoding.UTF8.GetBytes(_keyString);

            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

            // Seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional seconds
            // to a whole number.
            var now = Convert.ToInt64((DateTime.UtcNow - epoch).TotalSeconds);

            // The expiry is 30 minutes, or 1800 seconds, after issue.
            var _30minlater = now + 60 * 30;

            string header = "{\"alg\": \"HS256\", \"typ\":\"JWT\"}";

            string headerBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(header));

            // The payload holds a fixed access claim, the client id from the global settings, and
            // iat and exp as integer seconds.
            string payloadContent = @"{""access"":""integration"",""clientID"":""" + _globalSettings.GetMivabexId() + @""",""iat"":" + now.ToString() + @",""exp"":" + _30minlater.ToString() + @"}";

            string payloadContentBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(payloadContent));

            // Padding is removed before signing, so the signature covers exactly the text sent as
            // the first two parts.
            string payload = (headerBase64 + "." + payloadContentBase64).Replace("=", "");

            byte[] payloadBytes = Encoding.UTF8.GetBytes(payload);

            HMACSHA256 cryptographer = new HMACSHA256(symmetricKey);

            string signature = Convert.ToBase64String(cryptographer.ComputeHash(payloadBytes));

            string result = payload + "." + signature.Replace("=", "");

            // Maps the standard base64 characters to the base64url characters that JWT uses.
            return result.Replace('/', '_').Replace('+', '-');

        }

        /// <summary>
        /// PostAsJsonAsync serializes _globalJson as a JSON string value, so the body is the text
        /// wrapped in quotes rather than the raw text. The response or error is only logged.
        /// </summary>
        [Obsolete]
        private async Task<bool> Post()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    string response =
                        await (await client.PostAsJsonAsync(_globalUrl, _globalJson)).Content.ReadAsStringAsync();

                    _runningLog.LogMessage($"{nameof(HttpClientWorker)} : async post",
                        $"POST response from {_globalUrl} Response: {response}\n");
                }
                catch (Exception e)
                {
                    _runningLog.LogMessage($"{nameof(HttpClientWorker)}", $"POST error: {e}");
                }
            }
            
            return false;
        }

        [Obsolete]
        private async Task<bool> Get()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    await client.GetStringAsync(_globalUrl);
                }
                catch (Exception e)
                {
                    _runningLog.LogError(nameof(Get), $"GET error: {e}");
                }
            }
            
            return false;
        }
        
        
        /// <summary>
        /// Like the method above, but routed through the proxy handler, and an exception is not
        /// caught here.
        /// </summary>
        private async Task<bool> PostWithProxy()
        {
            using (HttpClient client = new HttpClient(ProxyHandler()))
            {
                string response = await (await client.PostAsJsonAsync(_globalUrl, _globalJson)).Content
                    .ReadAsStringAsync();
                _runningLog.LogMessage(nameof(PostWithProxy), $"Response from {_globalUrl} body: {response}");
            }
            return false;
        }

        private async Task<bool> GetWithProxy()
        {
            using (HttpClient client = new HttpClient(ProxyHandler()))
            {
                await client.GetStringAsync(_globalUrl);
            }
            return false;
        }

        /// <summary>
        /// The proxy address is the URL and port joined with a colon; for example, proxy URL X with
        /// port 8080 gives X:8080. The given user name and password replace the process's default
        /// credentials. PreAuthenticate sends them on requests after the first.
        /// </summary>
        private HttpClientHandler ProxyHandler()
        {
            string proxyUrl = $"{_globalProxyUrl}:{_globalProxyPort}";
            NetworkCredential networkCredential = new NetworkCredential(_globalProxyUserName, _globalProxyPassword);
            
            // The second argument, bypassOnLocal, is false, so local addresses also go through the
            // proxy.
            WebProxy proxy = new WebProxy(proxyUrl, false)
            {
                UseDefaultCredentials = false,
                Credentials = networkCredential
            };

            return new HttpClientHandler()
            {
                Proxy = proxy,
                PreAuthenticate = true,
                UseDefaultCredentials = false
            };
        }
    }
}
