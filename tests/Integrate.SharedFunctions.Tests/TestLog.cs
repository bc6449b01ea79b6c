/*
 * WaitFor polls the log file found by the app's name until every expected text is present or time
 * runs out. It then asserts each text, so a failure names the missing one. FreePort asks the
 * system for an unused loopback port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Integrate.SharedFunctions;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    // Helpers: a Log with its own app name, and a wait for the lines it writes on its own threads.
    internal static class TestLog
    {
        public const string Folder = "/var/log/";

        public static Log New(out string app)
        {
            // Format N gives 32 hex digits with no hyphens, so each call gets a unique app name
            // and therefore its own log file.
            app = "SharedFunctionsTest" + Guid.NewGuid().ToString("N");
            return new Log(app, "1.2.3");
        }

        public static Log New() => New(out _);

        public static string LogFile(string app) => Directory.GetFiles(Folder, app + "-*.jxlog").FirstOrDefault();

        public static string WaitFor(Func<string> path, params string[] texts)
        {
            var text = "";
            // This gives up to 200 polls, 50 ms apart, or about 10 seconds.
            for (var i = 0; i < 200 && !texts.All(text.Contains); i++)
            {
                Thread.Sleep(50);
                try
                {
                    // Read errors, such as the file not existing yet or path() giving null, are
                    // ignored, and the next poll tries again.
                    text = File.ReadAllText(path());
                }
                catch (Exception)
                {
                }
            }

            foreach (var expected in texts)
            {
                Assert.Contains(expected, text);
            }

            return text;
        }

        public static string WaitFor(string app, params string[] texts) => WaitFor(() => LogFile(app), texts);

        public static int FreePort()
        {
            // Port 0 makes the system choose a free port. The listener stops at once so that the
            // test can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
