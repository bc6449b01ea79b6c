/*
 * Sends one prepared text message as a single UDP datagram to port 32145 on the IP address given
 * at construction.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Integrate.SharedFunctions
{
    public class EnlightenDirectedUdpWorker
    {
        private readonly Log _runningLog = null;
        private readonly string _xmlToSend = "";
        private readonly string _playerIpString = "";

        public EnlightenDirectedUdpWorker(string ip, string msg, Log log)
        {
            _runningLog = log;
            _xmlToSend = msg;
            _playerIpString = ip;
        }

        public void Start()
        {
            // Each Start creates a fresh UdpClient and closes it in finally. A malformed IP string
            // makes IPAddress.Parse throw; that error, like any send error, is logged rather than
            // rethrown.
            UdpClient client = new UdpClient();

            try
            {
                IPAddress ipAddress = IPAddress.Parse(_playerIpString);

                _runningLog.LogMessage("EnlightenDirectedUdpWorker", "UDP message to IP: " + ipAddress.ToString() + " port: 32145");

                IPEndPoint ipEndpoint = new IPEndPoint(ipAddress, 32145);
                // ASCII encoding replaces any non-ASCII character in the message with a question
                // mark before sending.
                byte[] sendBytes = Encoding.ASCII.GetBytes(_xmlToSend);
                client.Send(sendBytes, sendBytes.Length, ipEndpoint);
            }
            catch (Exception ee)
            {
                _runningLog.LogError("EnlightenDirectedUdpWorker", "Unexpected error occurred: " + ee);
            }
            finally
            {
                client.Close();
            }
        }
    }
}
