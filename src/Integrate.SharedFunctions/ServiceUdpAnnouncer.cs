/*
 * Builds a JSON announcement carrying the application name, the configured port and the site IDs,
 * then passes it to the inherited Start method.
 */
using System.Linq;
using System.Threading;
using Integrate.SharedSchemas.Udp;

using Newtonsoft.Json;

namespace Integrate.SharedFunctions
{
    public class ServiceUdpAnnouncer : UdpAnnouncer
    {
        public ServiceUdpAnnouncer(int broadcastPort, string appName, Log log, BaseGlobalSettings globalSettings, CancellationTokenSource cancellationTokenSource)
            : base(broadcastPort, appName, log, globalSettings, cancellationTokenSource)
        {
        }
        public void Announce()
        {
            // Port and sites are read once, so the string handed to Start won't reflect later
            // settings changes.
            Start(
                JsonConvert.SerializeObject(
                    new UdpMessage
                    {
                        Type = AppName,
                        Port = GlobalSettings.GetPort(),
                        Sites = GlobalSettings.GetSites().Select(s => s.SiteId).ToArray(),
                    }));
        }
    }
}
