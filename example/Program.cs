/*
 * Writes a service settings file to the temp folder, reads it back, and copies its port, server
 * URL and sites into a global settings object. It then logs and prints the result and names a log
 * file. The file must be generated before it is read. The global settings are filled only from the
 * loaded copy, so the printed values show what came back through the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Integrate.SharedFunctions;

namespace Integrate.SharedFunctions.Example
{
    // Starts up as a Mivabex service does: settings file, running settings, log.
    public static class Program
    {
        public static void Main()
        {
            const string appName = "IntegrateExample";
            var log = new Log(appName, "1.0.0");
            var settingsPath = Path.Combine(Path.GetTempPath(), "IntegrateExample.settings.json");
            var worker = new SharedSettingsWorker(log);
            // Writes process name, port 7470, debug on, two sites, server URL and client id; the
            // same path is read back below.
            worker.GenerateIntegrateServiceSettings(settingsPath, appName, 7470, true, new[] { "site-1", "site-2" }, "http://127.0.0.1:7480", "example-client");

            var loaded = worker.GetIntegrateServiceSettings(settingsPath);
            var globalSettings = new BaseGlobalSettings { IntegrationName = loaded.Process };
            globalSettings.SetPort(loaded.Port);
            globalSettings.SetServerUrl(loaded.ServerUrl);
            // Each site id string from the file is added through its own NewSite call.
            foreach (var site in loaded.Sites)
            {
                globalSettings.NewSite(site);
            }

            var sites = string.Join(", ", globalSettings.GetSites().Select(s => s.SiteId));
            log.LogMessage("Example", $"Port: {globalSettings.GetPort()}, sites: {sites}");

            Console.WriteLine($"Settings file: {settingsPath}");
            Console.WriteLine($"Process: {loaded.Process}, port: {globalSettings.GetPort()}, debug: {loaded.Debug}");
            Console.WriteLine($"Sites: {sites}");
            Console.WriteLine($"Server: {globalSettings.GetServerUrl()}, client id: {loaded.MivabexClientId}");
            Thread.Sleep(500);
            var logFolder = OperatingSystem.IsWindows() ? @"C:\Mivabex\Logs\" : "/var/log/";
            // Max returns the matching path that sorts last. It throws when no file matches, and
            // GetFiles throws when the folder is absent.
            Console.WriteLine($"Log: {Directory.GetFiles(logFolder, appName + "-*.jxlog").Max()}");
        }
    }
}
