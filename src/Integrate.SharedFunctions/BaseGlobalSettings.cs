/*
 * Holds an integration's process-wide settings behind get/set methods that read and write one
 * private BaseRunningSettings object. The constructor builds that object with the port from
 * Constants, debug off and an empty server URL. It also creates a site list that is shared by the
 * public Sites property and the settings object. Sites added through NewSite therefore also show
 * through Sites, until SetSites puts a different list in the settings. The running checker is kept
 * apart, in a public property with its own setter and getter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integrate.SharedSchemas;

namespace Integrate.SharedFunctions
{
    public class BaseGlobalSettings
    {
        public SharedRunningChecker TheEyeChecks { get; set; }
        private readonly BaseRunningSettings _settings;
        public string IntegrationName { get; set; }
        public List<Site> Sites { get; set; }

        public BaseGlobalSettings()
        {
            IntegrationName = "wHaTisMyNameFather";
            Sites = new List<Site>();
            _settings = new BaseRunningSettings {Sites = Sites, Port = Constants.PortNumber, Debug = false, ServerUrl = ""};
        }

        public int GetPort()
        {
            return _settings.Port;
        }

        public void SetPort(int newPort)
        {
            _settings.Port = newPort;
        }

        public bool GetDebug()
        {
            return _settings.Debug;
        }

        public void SetDebug(bool debug)
        {
            _settings.Debug = debug;
        }

        public string GetServerUrl()
        {
            return _settings.ServerUrl;
        }

        public void SetServerUrl(string url)
        {
            _settings.ServerUrl = url;
        }

        public string GetMivabexId()
        {
            return _settings.MivabexId;
        }
        
        public void SetMivabexId(string id)
        {
            _settings.MivabexId = id;
        }

        public List<Site> GetSites()
        {
            return _settings.Sites;
        }

        public void GetSites(out List<Site> sites)
        {
            sites = _settings.Sites;
        }

        public void SetSites(List<Site> sites)
        {
            _settings.Sites = sites;
        }

        public void GetDataAnalyticsEnabled(out bool? enabled)
        {
            enabled = _settings.DataAnalyticsEnabled;
        }

        public void SetDataAnalyticsEnabled(bool? enabled)
        {
            _settings.DataAnalyticsEnabled = enabled;
        }

        public void NewSite(string siteId)
        {
            _settings.Sites.Add(new Site { SiteId = siteId });
        }

        public void GetSite(string siteID, out Site site)
        {
            // When no site's id matches, a new empty Site is returned instead of null. The match
            // uses string.Equals, so it is ordinal and case-sensitive: "ABC" does not find "abc".
            site = _settings.Sites.FirstOrDefault(s => s.SiteId.Equals(siteID)) ?? new Site();
        }

        public bool SiteExists(string siteID)
        {
            // Uses the same ordinal, case-sensitive match as GetSite.
            return _settings.Sites.Exists(s => s.SiteId.Equals(siteID));
        }

        public void SetEyeChecker(SharedRunningChecker intereimChecker)
        {
            TheEyeChecks = intereimChecker;
        }

        public SharedRunningChecker GetEyeChecker()
        {
            return TheEyeChecks;
        }
    }
}
