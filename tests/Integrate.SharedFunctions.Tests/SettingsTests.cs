/*
 * Round-trips configuration through the shared settings types. The BaseGlobalSettings setters are
 * checked against their getters, and each SharedSettingsWorker Generate method against its
 * matching Get method, using files in a temporary folder. The calling-settings JSON builder is run
 * with given inputs and with empty ones, and the UDP redirecter parser with a good file and a
 * missing one. Missing files are expected to give null or empty results plus a log line, not an
 * exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Integrate.SharedSchemas;
using Integrate.SharedSchemas.Call;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder
        /// and fixed file names never clash between tests.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void RunningSettingsReadBackWhatIsSetAndFindSitesById()
        {
            var settings = new BaseGlobalSettings();
            var checker = new SharedRunningChecker(TestLog.New());
            settings.SetPort(7500);
            settings.SetDebug(true);
            settings.SetServerUrl("http://127.0.0.1/api");
            settings.SetMivabexId("client-1");
            settings.SetDataAnalyticsEnabled(true);
            // The Same assertion below expects this very instance back, not an equal copy.
            settings.SetEyeChecker(checker);
            settings.NewSite("site-a");
            settings.NewSite("site-b");

            settings.GetDataAnalyticsEnabled(out var analytics);
            settings.GetSite("site-b", out var found);
            // An unknown id is expected to give a site object whose SiteId is null, not a null
            // object, because missing.SiteId is read below.
            settings.GetSite("site-z", out var missing);
            Assert.Equal(7500, settings.GetPort());
            Assert.True(settings.GetDebug());
            Assert.Equal("http://127.0.0.1/api", settings.GetServerUrl());
            Assert.Equal("client-1", settings.GetMivabexId());
            Assert.True(analytics);
            Assert.Same(checker, settings.GetEyeChecker());
            Assert.Equal("site-b", found.SiteId);
            Assert.Null(missing.SiteId);
            Assert.True(settings.SiteExists("site-a"));
            Assert.False(settings.SiteExists("site-z"));
            // Sites are expected back in the order NewSite added them.
            Assert.Equal(new[] { "site-a", "site-b" }, settings.GetSites().ConvertAll(s => s.SiteId));
        }

        [Fact]
        public void EachSettingsFileKindIsReadBackAsWritten()
        {
            var worker = new SharedSettingsWorker(TestLog.New());
            var sites = new[] { "s1", "s2" };
            // This local function hides System.IO.Path inside the method, which is why its own
            // body names the type in full.
            string Path(string name) => System.IO.Path.Combine(_folder, name);

            worker.GenerateServiceSettings(Path("service.json"), "Svc", 7001, true);
            worker.GenerateIntegrateServiceSettings(Path("integrate.json"), "Int", 7002, false, sites, "http://127.0.0.1", "mvx-1");
            worker.GeneratePmsServiceSettings(Path("pms.json"), "Pms", 7003, true, sites, true);
            worker.GenerateCallingServiceSettings(Path("calling.json"), "Call", 7004, false, sites);
            // The overload that takes a settings object carries fields such as
            // EmisServiceIdentifier, which the parameter-list overload has no argument for.
            worker.GenerateCallingServiceSettings(Path("calling2.json"), new CallingServiceSettings { Process = "Call2", EmisServiceIdentifier = "emis" });
            worker.GenerateManagerUiSettings(Path("ui.json"), "Ui", true);

            var service = worker.GetServiceSettings(Path("service.json"));
            Assert.Equal(("Svc", 7001, true), (service.Process, service.Port, service.Debug));
            var integrate = worker.GetIntegrateServiceSettings(Path("integrate.json"));
            Assert.Equal(("Int", 7002, "http://127.0.0.1", "mvx-1"), (integrate.Process, integrate.Port, integrate.ServerUrl, integrate.MivabexClientId));
            Assert.Equal(sites, integrate.Sites);
            var pms = worker.GetPmsServiceSettings(Path("pms.json"));
            Assert.True(pms.DataAnalyticsEnabled);
            Assert.Equal(sites, pms.Sites);
            // The array overload returns one entry per path, so with a single path, entry 0 is
            // that file's settings.
            Assert.Equal(7003, worker.GetPmsServiceSettings(new[] { Path("pms.json") })[0].Port);
            var calling = worker.GetCallingServiceSettings(Path("calling.json"));
            Assert.Equal(("Call", 7004), (calling.Process, calling.Port));
            Assert.Equal(sites, calling.Sites);
            Assert.Equal("emis", worker.GetCallingServiceSettings(Path("calling2.json")).EmisServiceIdentifier);
            var ui = worker.GetManagerUiSettings(Path("ui.json"));
            Assert.Equal(("Ui", true), (ui.Process, ui.Debug));
            // A file that does not exist is expected to give null rather than an exception.
            Assert.Null(worker.GetServiceSettings(Path("missing.json")));
        }

        [Fact]
        public void CallSettingsBecomeJson()
        {
            var worker = new SharedSettingsWorker(TestLog.New());

            // Sites are passed as Site objects but are expected in the JSON as plain id strings.
            // Debug is expected to be false, since there is no debug argument.
            worker.CallSettingsJSONCreator("Call", 7004, new[] { new Site { SiteId = "s1" } },
                new CallTypeReceivers { EnlCall = true }, new CallTypeServers { DsCall = true },
                new List<Coms> { new Coms { ComPort = "COM3", BaudRate = 9600 } },
                new List<CallingSettingsServices> { new CallingSettingsServices { Name = "replacer", Active = true } },
                new List<CallingSettingsDevices> { new CallingSettingsDevices { Ip = "127.0.0.1", Name = "Screen", Type = "EnlightenCall" } },
                "emis-1", out var json);

            var call = JObject.Parse(json);
            Assert.Equal("Call", (string)call["Process"]);
            Assert.Equal(7004, (int)call["Port"]);
            Assert.False((bool)call["Debug"]);
            Assert.Equal("s1", (string)call["Sites"][0]);
            Assert.True((bool)call["CallTypeReceivers"]["EnlCall"]);
            Assert.True((bool)call["CallTypeServers"]["DsCall"]);
            Assert.Equal("COM3", (string)call["Coms"][0]["ComPort"]);
            Assert.Equal("replacer", (string)call["Services"][0]["Name"]);
            Assert.Equal("Screen", (string)call["CallDevices"][0]["Name"]);
            Assert.Equal("emis-1", (string)call["EmisServiceIdentifier"]);

            // With null sites, fresh flag objects and empty lists, the output is expected to carry
            // a preset: both server call types on, a COM14 port, the replacer and sequentialTicket
            // services, and three call devices.
            worker.CallSettingsJSONCreator("Call", 7004, null, new CallTypeReceivers(), new CallTypeServers(), new List<Coms>(),
                new List<CallingSettingsServices>(), new List<CallingSettingsDevices>(), "emis-1", out var defaults);

            var preset = JObject.Parse(defaults);
            Assert.Equal((true, true), ((bool)preset["CallTypeServers"]["DsCall"], (bool)preset["CallTypeServers"]["EnlCall"]));
            Assert.Equal("COM14", (string)preset["Coms"][0]["ComPort"]);
            Assert.Equal(new[] { "replacer", "sequentialTicket" }, preset["Services"].Select(s => (string)s["Name"]));
            Assert.Equal(3, preset["CallDevices"].Count());
        }

        [Fact]
        public void RedirecterFileIsParsed()
        {
            var worker = new SharedSettingsWorker(TestLog.New(out var app));
            var path = Path.Combine(_folder, "redirecter.json");
            // The file uses lower-case keys, and the parser is expected to map them onto Port,
            // Debug, Sites and UdpSettings.
            File.WriteAllText(path, @"{ ""settings"": { ""port"": 5100, ""debug"": true }, ""sites"": [ ""s1"", ""s2"" ],
                ""udpsettings"": [ { ""destinationIp"": ""127.0.0.1"", ""udpPort"": 6100 } ] }");

            worker.UdpRedirecterJsonParser(path, out var settings);
            // A missing file still fills the out value, with a zero port and null UdpSettings, and
            // logs an error that names the path.
            worker.UdpRedirecterJsonParser(Path.Combine(_folder, "missing.json"), out var empty);

            Assert.Equal((5100, true), (settings.Port, settings.Debug));
            Assert.Equal(new[] { "s1", "s2" }, settings.Sites);
            Assert.Equal(("127.0.0.1", 6100), (settings.UdpSettings[0].DestinationIp, settings.UdpSettings[0].UdpPort));
            Assert.Equal(0, empty.Port);
            Assert.Null(empty.UdpSettings);
            TestLog.WaitFor(app, "UdpRedirecterJsonParser :: Error reading the file " + Path.Combine(_folder, "missing.json"));
        }
    }
}
