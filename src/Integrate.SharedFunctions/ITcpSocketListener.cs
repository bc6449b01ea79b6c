/*
 * Declares a start/terminate listener whose request handler returns its response through the given
 * callback.
 */
using System;
using System.Net.Sockets;

namespace Integrate.SharedFunctions
{
    public interface ITcpSocketListener
    {
        void HandleSocketRequest(string socketRequestData, Action<string> handleSocketResponse);
        void Start();
        void Terminate();
    }
}
