/*
 * Listens for UDP datagrams on a bound endpoint and passes each one, decoded as ASCII, to a
 * subclass's HandleResponse. Start binds the socket, then loops on a blocking Receive until Stop
 * or the cancellation token ends it. Stop, usually called from another thread, sets a flag, may
 * cancel, and closes the client to unblock Receive.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Integrate.SharedFunctions
{
    public abstract class UdpReceiver
    {
        protected readonly Log Log;
        protected readonly CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// True only when the token was created here, so Stop never cancels a token that the caller
        /// owns and may share.
        /// </summary>
        private readonly bool _canCancelSelf;
        private readonly IPEndPoint _ipEndPoint;
        private UdpClient _udpClient;
        /// <summary>
        /// Volatile so that the Start loop on another thread sees a Stop request.
        /// </summary>
        private volatile bool _stopped;

        public abstract void HandleResponse(string response);

        public UdpReceiver(Log log, IPEndPoint ipEndPoint, CancellationTokenSource cancellationTokenSource = null)
        {
            Log = log;
            _ipEndPoint = ipEndPoint;
            if (cancellationTokenSource == null)
            {
                CancellationTokenSource = new CancellationTokenSource();
                _canCancelSelf = true;
            }
            else
            {
                CancellationTokenSource = cancellationTokenSource;
                _canCancelSelf = false;
            }
        }

        public void Start()
        {
            IPEndPoint remoteEndpoint = null;
            try
            {
                _udpClient = new UdpClient {ExclusiveAddressUse = false};
                // ReuseAddress with non-exclusive use lets several receivers bind the same port.
                // If binding fails, Start logs and returns without entering the loop.
                _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _udpClient.Client.Bind(_ipEndPoint);
                remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
                Log.DebugLogMessage("UdpReceiver : Start", "UDP client configured successfully, listening for transmissions...");
            }
            catch (SocketException se)
            {
                Log.LogError("UdpReceiver : Start", $"Could not create UDP Client, socket exception thrown. Exception: {se}");
                return;
            }
            catch (Exception e)
            {
                Log.LogError("UdpReceiver : Start", $"Could not create UDP Client, exception thrown. Exception: {e}");
                return;
            }

            while (!CancellationTokenSource.IsCancellationRequested && !_stopped)
            {
                try
                {
                    var data = _udpClient.Receive(ref remoteEndpoint);
                    var response = Encoding.ASCII.GetString(data);
                    HandleResponse(response);
                }
                catch (Exception e)
                {
                    // Errors from HandleResponse and from a client closed by Stop both land here;
                    // after Stop, the loop condition then ends the loop.
                    Log.LogError("UdpReceiver : Start", $"Exception thrown parsing received UDP message. Exception: {e}");
                }
            }

            _udpClient.Close();
        }

        public void Stop()
        {
            _stopped = true;
            if (!CancellationTokenSource.IsCancellationRequested && _canCancelSelf)
            {
                CancellationTokenSource.Cancel();
            }

            _udpClient?.Close();
        }
    }
}
