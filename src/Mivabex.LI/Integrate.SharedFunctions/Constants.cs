namespace Integrate.SharedFunctions
{
    class Constants
    {
        public const int PortNumber = 7470;
        internal const int UdpAnnouncerTransmissionDelay = 40000; // 40 seconds.
    }
}
