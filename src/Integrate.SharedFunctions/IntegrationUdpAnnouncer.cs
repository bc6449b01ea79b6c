/*
 * Builds a small JSON announcement from the app name, the configured port and every site id, then
 * passes it to the base UdpAnnouncer's Start.
 */
namespace Integrate.SharedFunctions
{
    using System;
    using System.Threading;
    using Integrate.SharedSchemas;

    public class IntegrationUdpAnnouncer : UdpAnnouncer
    {
        public IntegrationUdpAnnouncer(int broadcastPort, string appName, Log log, BaseGlobalSettings globalSettings, CancellationTokenSource cancellationTokenSource) : base(broadcastPort, appName, log, globalSettings, cancellationTokenSource)
        {
        }

        public void Announce()
        {
            string sitesStr = "";

            foreach (Site site in GlobalSettings.GetSites())
            {
                if (!sitesStr.Equals(""))
                {
                    sitesStr = sitesStr + ",";
                }

                // Each site id is quoted without escaping. With app name X, port 7470 and sites 1
                // and 2, the text is {"type":"X","port":7470,"sites":["1","2"]}; no sites gives an
                // empty array.
                sitesStr = sitesStr + @"""" + site.SiteId + @"""";
            }

            string json = @"{" + 
                           @"""type"":""" + this.AppName + @"""" +
                           @"," +
                           @"""port"":" + GlobalSettings.GetPort() +
                           @"," +
                           @"""sites"":[" + sitesStr + @"]" +
                          @"}";

            base.Start(json);
        }
    }
}
