/*
 * Defines the settings shapes. A base of process name, port and debug flag is extended step by
 * step with sites, then with a server URL and client id, an analytics flag, or UDP destination
 * pairs. File wrappers nest each shape under a ServiceSettings property. Running settings hold
 * sites as Site objects, while file settings hold plain strings, so loaded sites must be
 * converted.
 */
using System.Collections.Generic;
using Integrate.SharedSchemas.Call;

namespace Integrate.SharedSchemas
{
    public class Site
    {
        public string SiteId { get; set; }
    }

    public class BaseRunningSettings
    {
        public List<Site> Sites { get; set; }
        public int Port { get; set; }
        public bool Debug { get; set; }
        public string ServerUrl { get; set; }
        public string MivabexId { get; set; }
        /// <summary>
        /// Nullable here, while PmsServiceSettings holds a plain bool, so an unset value stays
        /// distinct from false.
        /// </summary>
        public bool? DataAnalyticsEnabled { get; set; }
    }

    public class ServiceSettings
    {
        public string Process { get; set; }
        public int Port { get; set; }
        public bool Debug { get; set; }
    }

    public class ServiceSettingsWithSites : ServiceSettings
    {
        public string[] Sites { get; set; }
    }

    public class IntegrateServiceSettings : ServiceSettingsWithSites
    {
        public string ServerUrl { get; set; }
        public string MivabexClientId { get; set; }
    }

    public class PmsServiceSettings : ServiceSettingsWithSites
    {
        public bool DataAnalyticsEnabled { get; set; }
    }

    public class ManagerUiSettings
    {
        public string Process { get; set; }
        public bool Debug { get; set; }
    }

    public class UdpPredircterSettings : ServiceSettingsWithSites
    {
        public List<UdpPair> UdpSettings { get; set; }
    }

    public class UdpPair
    {
        public string DestinationIp { get; set; }
        public int UdpPort { get; set; }
    }

    /// <summary>
    /// Each wrapper's single ServiceSettings property becomes the one member at the root of its
    /// settings file.
    /// </summary>
    public class ServiceSettingsFile
    {
        public ServiceSettings ServiceSettings { get; set; }
    }

    public class IntegrateServiceSettingsFile
    {
        public IntegrateServiceSettings ServiceSettings { get; set; }
    }

    public class PmsServiceSettingsFile
    {
        public PmsServiceSettings ServiceSettings { get; set; }
    }

    public class CallingServiceSettingsFile
    {
        public CallingServiceSettings ServiceSettings { get; set; }
    }

    public class ManagerUiSettingsFile
    {
        public ManagerUiSettings ServiceSettings { get; set; }
    }
}
