/*
 * Groups one socket with a 1024-byte buffer and a StringBuilder for received text.
 */
using System.Net.Sockets;
using System.Text;

namespace Integrate.SharedFunctions
{
    public class StateObject
    {
        public Socket ClientSocket;
        public byte[] Buffer = new byte[1024];
        public StringBuilder ReceivedMessage = new StringBuilder();
    }
}
