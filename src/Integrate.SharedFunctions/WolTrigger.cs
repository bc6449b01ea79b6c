/*
 * Sends a Wake-on-LAN magic packet for one MAC address as a single UDP datagram to a broadcast
 * endpoint on the configured port, which defaults to 9. Failures are logged instead of thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Integrate.SharedFunctions
{
    public class WolTrigger
    {

        private readonly Log _runningLog;
        private readonly int _port;
        private readonly string _macAddress = "";
        public WolTrigger(string macAddress, Log log, int port = 9)
        {

            _macAddress = macAddress;
            _port = port;
            _runningLog = log;
        }

        public void WOLgo()
        {
            try
            {
                UdpClient client = new UdpClient();
                try
                {
                    IPEndPoint ep = new IPEndPoint(Constants.BroadcastAddress, _port); // endpoint where server is listening
                    // Only colon separators are removed. A MAC written with dashes keeps them,
                    // Convert.ToByte then throws, and the error is logged below.
                    string[] macAddressParts = _macAddress.Split(':');
                    string macInHex = "";
                    foreach (string macAddressPart in macAddressParts)
                    {
                        macInHex = macInHex + macAddressPart;
                    }

                    string repeatedMac = "";
                    for (int i = 0; i < 16; i++)
                    {
                        repeatedMac = repeatedMac + macInHex;
                    }

                    // Six 0xFF bytes followed by the MAC repeated 16 times. For 01:23:45:67:89:AB
                    // this gives 12 + 16×12 = 204 hex characters, or 102 bytes.
                    string magicPacketHex = "FFFFFFFFFFFF";
                    magicPacketHex = magicPacketHex + repeatedMac;
                    byte[] bytes = new byte[magicPacketHex.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        // Each pair of hex characters is parsed as one base-16 byte.
                        bytes[i] = Convert.ToByte(magicPacketHex.Substring(i * 2, 2), 16);
                    }
                    client.Send(bytes, bytes.Length, ep);
                }
                catch (Exception e)
                {
                    _runningLog.LogError("WolTrigger", "Could not send the wake packet to " + _macAddress + ": " + e);
                }
                finally
                {
                    // Releases the socket whether or not the send succeeded.
                    client.Close();
                }

            }
            catch (Exception e)
            {
                _runningLog.LogError("WolTrigger", "Could not create the UDP client: " + e);
            }

        }
    }
}
