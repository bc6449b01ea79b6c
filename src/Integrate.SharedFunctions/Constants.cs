/*
 * Shared network constants: the listening port, an announcer delay in milliseconds and the IPv4
 * broadcast address.
 */
using System.Net;

namespace Integrate.SharedFunctions
{
    public class Constants
    {
        public const int PortNumber = 7470;
        internal const int UdpAnnouncerTransmissionDelay = 40000; // 40 seconds.
        public static IPAddress BroadcastAddress = IPAddress.Broadcast;
    }
}
