/*
 * Reads and writes JSON settings files for several kinds of services, and also builds call
 * settings and parses UDP redirecter settings. Each Get method reads a file's text through the
 * injected file manager. It deserializes that text into a wrapper type and returns the wrapper's
 * ServiceSettings. Each Generate method does the reverse: it wraps a settings object and writes
 * indented JSON straight to disk with File.WriteAllText, not through the file manager, and it logs
 * write failures instead of throwing them. CallSettingsJSONCreator fills unset sections with
 * preset values and returns compact JSON through an out string, while UdpRedirecterJsonParser
 * reads a loosely typed JSON file field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Integrate.SharedSchemas;
using Integrate.SharedSchemas.Call;
using Integrate.SharedSchemas.ServiceManagement;
using Newtonsoft.Json;

namespace Integrate.SharedFunctions
{
    /// <summary>
    /// No field is reassigned after construction, so one instance can serve repeated reads and
    /// writes; the constructor fixes the log and the file manager.
    /// </summary>
    public class SharedSettingsWorker : ISharedSettingsWorker
    {
        private readonly List<Site> _sites = new List<Site> { new Site { SiteId = "default" } };

        /// <summary>
        /// Protected so that derived classes log through the same logger that this class and its
        /// default file manager use.
        /// </summary>
        protected readonly Log _log;
        private readonly IFileManager _fileManager;

        private readonly Formatting _formatting = Formatting.Indented;

        /// <summary>
        /// When no file manager is passed, one is built around the same log, so reads and error
        /// logging share one logger.
        /// </summary>
        public SharedSettingsWorker(Log log, IFileManager fileManager = null)
        {
            _log = log;
            _fileManager = fileManager ?? new FileManager(_log);
        }

        /// <summary>
        /// Returns null when the file content deserializes to null, because the null-conditional
        /// stops before ServiceSettings. Exceptions from reading the file or from malformed JSON
        /// are not caught here and reach the caller.
        /// </summary>
        public ServiceSettings GetServiceSettings(
            string path)
            => JsonConvert.DeserializeObject<ServiceSettingsFile>(
                _fileManager.GetFileContentAsString(path))?.ServiceSettings;

        public IntegrateServiceSettings GetIntegrateServiceSettings(
            string path)
            => JsonConvert.DeserializeObject<IntegrateServiceSettingsFile>(
                _fileManager.GetFileContentAsString(path))?.ServiceSettings;

        public PmsServiceSettings GetPmsServiceSettings(
            string path)
            => JsonConvert.DeserializeObject<PmsServiceSettingsFile>(
                _fileManager.GetFileContentAsString(path))?.ServiceSettings;

        /// <summary>
        /// Produces one entry per path in the same order, so result[i] belongs to paths[i]. An
        /// entry is null when its file deserializes to null, and one failing file stops the whole
        /// call with its exception.
        /// </summary>
        public PmsServiceSettings[] GetPmsServiceSettings(
            string[] paths)
            => paths.Select(
                p => JsonConvert.DeserializeObject<PmsServiceSettingsFile>(_fileManager.GetFileContentAsString(p))
                    ?.ServiceSettings).ToArray();

        public CallingServiceSettings GetCallingServiceSettings(
            string path)
            => JsonConvert.DeserializeObject<CallingServiceSettingsFile>(
                _fileManager.GetFileContentAsString(path))?.ServiceSettings;

        public ManagerUiSettings GetManagerUiSettings(
            string path)
            => JsonConvert.DeserializeObject<ManagerUiSettingsFile>(
                _fileManager.GetFileContentAsString(path))?.ServiceSettings;

        /// <summary>
        /// Overwrites any existing file at path; the values are nested under the wrapper's
        /// ServiceSettings property, which is the shape GetServiceSettings reads back.
        /// </summary>
        public void GenerateServiceSettings(
            string path,
            string process,
            int port,
            bool debug)
        {
            var serviceSettings = new ServiceSettings
            {
                Process = process,
                Port = port,
                Debug = debug
            };

            var serviceSettingsFile = new ServiceSettingsFile
            { ServiceSettings = serviceSettings };

            WriteSettingsToLocation(path, JsonConvert.SerializeObject(serviceSettingsFile, _formatting));
        }

        public void GenerateManagerUiSettings(
            string path,
            string process,
            bool debug)
        {
            var managerUiSettings = new ManagerUiSettings
            {
                Process = process,
                Debug = debug
            };

            var serviceSettingsFile = new ManagerUiSettingsFile
            { ServiceSettings = managerUiSettings };

            WriteSettingsToLocation(path, JsonConvert.SerializeObject(serviceSettingsFile, _formatting));
        }

        public void GenerateIntegrateServiceSettings(
            string path,
            string process,
            int port,
            bool debug,
            string[] sites,
            string serverUrl,
            string mivabexClientId)
        {
            var serviceSettings = new IntegrateServiceSettings
            {
                Process = process,
                Port = port,
                Debug = debug
            };
            // Sites, ServerUrl and the client id are set after the initializer on the same object,
            // which is then wrapped and written once below.
            serviceSettings.Sites = sites;
            serviceSettings.ServerUrl = serverUrl;
            serviceSettings.MivabexClientId = mivabexClientId;

            var serviceSettingsFile = new IntegrateServiceSettingsFile
            { ServiceSettings = serviceSettings };

            WriteSettingsToLocation(path, JsonConvert.SerializeObject(serviceSettingsFile, _formatting));
        }

        public void GeneratePmsServiceSettings(
            string path,
            string process,
            int port,
            bool debug,
            string[] sites,
            bool dataAnalyticsEnabled)
        {
            var serviceSettings = new PmsServiceSettings
            {
                Process = process,
                Port = port,
                Debug = debug
            };
            serviceSettings.Sites = sites;
            serviceSettings.DataAnalyticsEnabled = dataAnalyticsEnabled;

            var serviceSettingsFile = new PmsServiceSettingsFile
            { ServiceSettings = serviceSettings };

            WriteSettingsToLocation(path, JsonConvert.SerializeObject(serviceSettingsFile, _formatting));
        }

        public void GenerateCallingServiceSettings(
            string path,
            string process,
            int port,
            bool debug,
            string[] sites)
        {
            var serviceSettings = new CallingServiceSettings
            {
                Process = process,
                Port = port,
                Debug = debug
            };
            serviceSettings.Sites = sites;

            var serviceSettingsFile = new CallingServiceSettingsFile
            { ServiceSettings = serviceSettings };

            WriteSettingsToLocation(path, JsonConvert.SerializeObject(serviceSettingsFile, _formatting));
        }

        /// <summary>
        /// Writes a caller-built settings object as given, so fields beyond the other overload's
        /// process, port, debug and sites also reach the file.
        /// </summary>
        public void GenerateCallingServiceSettings(
            string path,
            CallingServiceSettings settings)
        {
            var serviceSettingsFile = new CallingServiceSettingsFile
            { ServiceSettings = settings };

            WriteSettingsToLocation(path, JsonConvert.SerializeObject(serviceSettingsFile, _formatting));
        }

        /// <summary>
        /// Any exception, such as a missing directory or a denied write, is logged with its full
        /// text and swallowed, so the Generate methods return normally whether or not the file was
        /// saved.
        /// </summary>
        private void WriteSettingsToLocation(
            string location,
            string contents)
        {
            try
            {
                File.WriteAllText(location, contents);
            }
            catch (Exception e)
            {
                _log.LogError($"SharedSettingsWorker : WriteSettingsToLocation", "Error saving file:\n" + e);
            }
        }

        /// <summary>
        /// CallSettingsJSONCreator creates a new callSettings file with preset values.
        /// </summary>
        /// <param name="process">string passed in that says what kind of process this is.
        /// </param>
        /// <param name="port">int passed in to give the port, so not to have a conflict.
        /// </param>
        /// <param name="sites">Site[] to describe which site this call settings file is.
        /// </param>
        /// <param name="callTypeReceivers">CallTypeReceivers this tells the call what 
        /// kind of receivers are used, i.e. UDP, Remote, Enl and COM ports.
        /// </param>
        /// <param name="callTypeServers">CallTypeServers this tells the what kind of 
        /// call servers used, DS_Call and Enl_Call
        /// </param>
        /// <param name="listComs">List<Coms> a list to fill all the different COM ports
        /// with their associated data.
        /// </param>
        /// <param name="listServices">List<CallingSettingsServices> To dictate the services that 
        /// need to be set on.
        /// </param>
        /// <param name="listcallDevices">List<CallingSettingsDevices> To dictate the call
        /// devices that are been used.
        /// </param>
        /// <param name="emisServiceIdentifier">string passed in to set the service identifier.
        /// </param>
        /// <param name="outSettings">string passed in out as the pre set file gets 
        /// passed back up.
        /// </param>
        public void CallSettingsJSONCreator(
            string process,
            int port,
            Site[] sites,
            CallTypeReceivers callTypeReceivers,
            CallTypeServers callTypeServers,
            List<Coms> listComs,
            List<CallingSettingsServices> listServices,
            List<CallingSettingsDevices> listcallDevices,
            string emisServiceIdentifier,
            out string outSettings)
        {
            // Set first so the out value is an empty string if anything below throws, since the
            // catch only logs.
            outSettings = "";
            try
            {
                var callSettings = new CallingServiceSettings();
                callSettings.Process = process;
                callSettings.Port = port;
                // Reccomended that this be off, don't want to bomb the log
                // files with all the information in a remote test file.
                callSettings.Debug = false;
                // Keeps only each site's SiteId. A null array leaves Sites null, while a null
                // element inside it throws, and then outSettings stays empty.
                callSettings.Sites = sites?.Select(s => s.SiteId).ToArray();
                
                // Puts in some default values in the options below that have
                // not be updated,
                if (callTypeReceivers == new CallTypeReceivers())
                {
                    // Reached only when the passed value compares equal to a default-constructed
                    // one under CallTypeReceivers' own equality; all four receiver flags end up
                    // false.
                    callTypeReceivers.EmisUdp = false;
                    callTypeReceivers.RemoteCall = false;
                    callTypeReceivers.EnlCall = false;
                    callTypeReceivers.ComPort = false;
                }

                // The same default check for servers, but here the value is replaced by a new
                // instance with DsCall and EnlCall switched on, instead of being changed in place.
                if (callTypeServers == new CallTypeServers())
                {
                    callTypeServers = new CallTypeServers();
                    callTypeServers.DsCall = true;
                    callTypeServers.EnlCall = true;
                }

                // A null or empty list is replaced by a single COM14 entry at 9600 baud; a
                // non-empty list is used as the same list object.
                if (listComs == null || listComs.Count == 0)
                {
                    listComs = new List<Coms>();
                    var singleCom = new Coms();
                    singleCom.ComPort = "COM14";
                    singleCom.BaudRate = 9600;
                    listComs.Add(singleCom);
                }

                // The default services are replacer and then sequentialTicket, both active.
                if (listServices == null || listServices.Count == 0)
                {
                    listServices = new List<CallingSettingsServices>();
                    var replacerServices = new CallingSettingsServices();
                    replacerServices.Name = "replacer";
                    replacerServices.Active = true;
                    var sequetialTicketService = new CallingSettingsServices();
                    sequetialTicketService.Name = "sequentialTicket";
                    sequetialTicketService.Active = true;
                    listServices.Add(replacerServices);
                    listServices.Add(sequetialTicketService);
                }

                if (listcallDevices == null || listcallDevices.Count == 0)
                {
                    // Creates 3 default clients
                    listcallDevices = new List<CallingSettingsDevices>();
                    var firstClient = new CallingSettingsDevices();
                    firstClient.Ip = "10.0.0.220";
                    firstClient.Name = "Screen One";
                    firstClient.Type = "ConnectDisplay";
                    var secondClient = new CallingSettingsDevices();
                    secondClient.Ip = "10.0.0.221";
                    secondClient.Name = "Screen Two";
                    secondClient.Type = "EnlightenCall";
                    var broadcastClient = new CallingSettingsDevices();
                    broadcastClient.Ip = "255.255.255.255";
                    broadcastClient.Name = "Contigency Screen";
                    broadcastClient.Type = "EnlightenBroadcast";
                    listcallDevices.Add(firstClient);
                    listcallDevices.Add(secondClient);
                    listcallDevices.Add(broadcastClient);
                }

                // Sets each section
                callSettings.CallTypeReceivers = callTypeReceivers;
                callSettings.CallTypeServers = callTypeServers;
                callSettings.Coms = listComs;
                callSettings.Services = listServices;
                callSettings.CallDevices = listcallDevices;
                callSettings.EmisServiceIdentifier = emisServiceIdentifier;
                
                // Serialized without the indented formatting that the Generate methods use, so the
                // out string is compact JSON; nothing is written to disk here.
                outSettings = JsonConvert.SerializeObject(callSettings);
            }
            catch (System.Exception e)
            {
                // On failure the error is logged and outSettings keeps the empty string set at the
                // start.
                _log.LogError(
                    "CallSettingsJSONCreator",
                    "Error on creating the call JSON. Error:\n" + e);
            }
        }

        /// <summary>
        /// UdpRedirecterJsonParser Takes the udp redirecter Json and parses it into its own class.
        /// </summary>
        /// <param name="location">string passed in to tell where the Json file is on disk.
        /// </param>
        /// <param name="outSettings">UdpPredircterSettings out given as a reference to 
        /// the callee. No settings on the way in.
        /// </param>
        public void UdpRedirecterJsonParser(
            string location,
            out UdpPredircterSettings outSettings)
        {
            // Created before any reading so the caller always receives an object; on failure it
            // keeps default values or whatever fields were filled before the error.
            outSettings = new UdpPredircterSettings();
            try
            {
                // Reads the file directly rather than through the file manager. It parses into a
                // dynamic object, so properties are looked up by name at run time.
                dynamic jObj = JsonConvert.DeserializeObject(File.ReadAllText(@location));
                try
                {
                    // Expects port and debug under a top-level settings object; a missing property
                    // makes the dynamic access fail before anything is set.
                    outSettings.Port = Convert.ToInt32(jObj.settings.port.Value);
                    outSettings.Debug = Convert.ToBoolean(jObj.settings.debug.Value);
                    var sitesAdder = " ";
                    var udpSites = new List<string>();
                    // Each sites entry is copied out as a plain string, so sites ["a","b"] becomes
                    // Sites {"a","b"}. Entries found null are skipped.
                    foreach (var item in jObj.sites)
                    {
                        if (item != null)
                        {
                            // Taking it out of Newtonsoft class into string
                            udpSites.Add((string)item.Value);
                            sitesAdder += item.Value + " ";
                        }
                    }
                    // Stored before the udpsettings loop, so an error in that loop leaves Sites
                    // filled while UdpSettings keeps its initial value.
                    outSettings.Sites = udpSites.ToArray();

                    var udpSettings = new List<UdpPair>();
                    // Each udpsettings entry must have destinationIp and udpPort; udpPort goes
                    // through Convert.ToInt32, so a value that does not convert ends the loop in
                    // the inner catch.
                    foreach (var item in jObj.udpsettings)
                    {
                        if (item != null)
                        {
                            udpSettings.Add(
                                new UdpPair
                                {
                                    DestinationIp = item.destinationIp,
                                    UdpPort = Convert.ToInt32(item.udpPort)
                                });
                        }
                    }

                    // Assigned only after every entry has converted, so UdpSettings is never left
                    // partly filled.
                    outSettings.UdpSettings = udpSettings;
                }
                catch (Exception e)
                {
                    // Covers missing or mistyped fields after the file has parsed, and names the
                    // file in the log message.
                    _log.LogError("UdpRedirecterJsonParser", "Error reading the settings in " + location + ". Error:\n" + e);
                }
            }
            catch (Exception e)
            {
                // Covers the file itself: a missing file, an unreadable path, or text that is not
                // valid JSON.
                _log.LogError("UdpRedirecterJsonParser", "Error reading the file " + location + ". Error:\n" + e);
            }
        }
    }
}
