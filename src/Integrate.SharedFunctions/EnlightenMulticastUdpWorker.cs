/*
 * Sends a text message, fixed at construction, as a single UDP datagram to
 * Constants.BroadcastAddress on port 32145. Each Start call opens its own UdpClient and sends
 * once. It logs any exception instead of throwing, and it always closes the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Integrate.SharedFunctions
{
    public class EnlightenMulticastUdpWorker
    {
        private readonly Log _runningLog;
        private readonly string xmlToSend = "";

        public EnlightenMulticastUdpWorker(string msg, Log log)
        {
            _runningLog = log;
            this.xmlToSend = msg;
        }

        public void Start()
        {

            UdpClient udpClient = new UdpClient();
            try
            {
                this._runningLog.LogMessage("EnlightenMulticastUdpWorker", "Brodcasting to UDP 32145");
                IPEndPoint ep = new IPEndPoint(Constants.BroadcastAddress, 32145);
                // Encoding.ASCII replaces each non-ASCII character with '?', so the message must
                // be ASCII text to arrive unchanged.
                byte[] sendBytes = Encoding.ASCII.GetBytes(this.xmlToSend);

                udpClient.Send(sendBytes, sendBytes.Length, ep);
            }
            catch (Exception e)
            {
                _runningLog.LogError("EnlightenMulticastUdpWorker", "Unexpected error occurred: " + e);
            }
            finally
            {
                udpClient.Close();
            }
        }
    }
}
