/*
 * Declares creation and reading of per-service settings. Each Generate method writes settings for
 * a process to a path, and each Get method reads the matching typed settings object back from a
 * path. Two methods return their result through an out parameter.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using Integrate.SharedSchemas;
using Newtonsoft.Json;
using Integrate.SharedFunctions;
using System.Net.NetworkInformation;
using Integrate.SharedSchemas.Call;

namespace Integrate.SharedFunctions
{
    public interface ISharedSettingsWorker
    {
        /// <summary>
        /// Builds calling settings JSON from the given sites, call types, coms, services and
        /// devices, and hands the text back through outSettings.
        /// </summary>
        void CallSettingsJSONCreator(string process, int port, Site[] sites, CallTypeReceivers callTypeReceivers, CallTypeServers callTypeServers, List<Coms> listComs, List<CallingSettingsServices> listServices, List<CallingSettingsDevices> listcallDevices, string emisServiceIdentifier, out string outSettings);
        void GenerateCallingServiceSettings(string path, string process, int port, bool debug, string[] sites);
        /// <summary>
        /// Overload that takes a ready CallingServiceSettings object instead of separate values.
        /// </summary>
        void GenerateCallingServiceSettings(string path, CallingServiceSettings settings);
        void GenerateIntegrateServiceSettings(string path, string process, int port, bool debug, string[] sites, string serverUrl, string mivabexClientId);
        void GenerateManagerUiSettings(string path, string process, bool debug);
        void GeneratePmsServiceSettings(string path, string process, int port, bool debug, string[] sites, bool dataAnalyticsEnabled);
        void GenerateServiceSettings(string path, string process, int port, bool debug);
        CallingServiceSettings GetCallingServiceSettings(string path);
        IntegrateServiceSettings GetIntegrateServiceSettings(string path);
        ManagerUiSettings GetManagerUiSettings(string path);
        PmsServiceSettings GetPmsServiceSettings(string path);
        ServiceSettings GetServiceSettings(string path);
        void UdpRedirecterJsonParser(string location, out UdpPredircterSettings outSettings);
    }
}
