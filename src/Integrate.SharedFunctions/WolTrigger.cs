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
                    string[] strMacAddress = _macAddress.Split(':');
                    string s1 = "";
                    foreach (string s2 in strMacAddress)
                    {
                        s1 = s1 + s2;
                    }

                    string macInHex = s1;
                    string s = "";
                    for (int i = 0; i < 16; i++)
                    {
                        s = s + macInHex;
                    }

                    string sMac = "FFFFFFFFFFFF";
                    sMac = sMac + s;
                    byte[] bytes = new byte[sMac.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = Convert.ToByte(sMac.Substring(i * 2, 2), 16);
                    }
                    client.Send(bytes, bytes.Length, ep);
                }
                catch (Exception e)
                {
                    _runningLog.LogError("WolTrigger", "Could not send the wake packet to " + _macAddress + ": " + e);
                }
                finally
                {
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
