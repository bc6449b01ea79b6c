/*
 * Plain settings shapes for a calling service: CallingServiceSettings adds to the sites-aware base
 * settings two flag records that switch call receivers and servers on or off, plus lists of serial
 * ports, named services and network devices. None of these types has logic, and each list property
 * stays null until it is set.
 */
using System.Collections.Generic;

namespace Integrate.SharedSchemas.Call
{
    public class CallingServiceSettings : ServiceSettingsWithSites
    {
        public CallTypeReceivers CallTypeReceivers { get; set; }
        public CallTypeServers CallTypeServers { get; set; }
        public List<Coms> Coms { get; set; }
        public List<CallingSettingsServices> Services { get; set; }
        public List<CallingSettingsDevices> CallDevices { get; set; }
        public string EmisServiceIdentifier { get; set; }
    }

    /// <summary>
    /// A record, so two instances with equal flags compare equal, unlike the classes beside it.
    /// </summary>
    public record CallTypeReceivers
    {
        public bool EmisUdp { get; set; }
        public bool RemoteCall { get; set; }
        public bool EnlCall { get; set; }
        public bool ComPort { get; set; }
    }

    public record CallTypeServers
    {
        public bool DsCall { get; set; }
        public bool EnlCall { get; set; }
    }

    public class Coms
    {
        public string ComPort { get; set; }
        public int BaudRate { get; set; }
    }

    public class CallingSettingsServices
    {
        public string Name { get; set; }
        public bool Active { get; set; }
    }

    public class CallingSettingsDevices
    {
        public string Ip { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
