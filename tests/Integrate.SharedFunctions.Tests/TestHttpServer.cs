/*
 * Records the method, body and Authorization header of the request handled last, and answers every
 * request with the same bytes and status.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Integrate.SharedFunctions.Tests
{
    // Helper: an HTTP endpoint on 127.0.0.1 that answers every request with one reply and keeps the last request.
    internal sealed class TestHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; } = $"http://127.0.0.1:{TestLog.FreePort()}/";
        public string Method { get; private set; }
        public string Body { get; private set; }
        public string Authorization { get; private set; }

        public TestHttpServer(byte[] reply, int status = 200)
        {
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The loop runs on a pool thread, and GetContext blocks until a request comes. The
            // properties are overwritten on each request, so they describe only the most recent
            // one.
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    var context = _listener.GetContext();
                    Method = context.Request.HttpMethod;
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Authorization = context.Request.Headers["Authorization"];
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(reply);
                    context.Response.Close();
                }
            });
        }

        /// <summary>
        /// Closing the listener ends IsListening, so the loop stops taking requests.
        /// </summary>
        public void Dispose() => _listener.Close();
    }
}
