/*
 * Declares a client that sends a string message and returns a string.
 */
using System.Net.Sockets;

namespace Integrate.SharedFunctions
{
    public interface ITcpSocketClient
    {
        string SendMessage(string message);
    }
}
