/*
 * Accepts a TCP connection and feeds its text data to a subclass handler that can answer on the
 * same connection. Start blocks until one client connects, then runs HandleListening on a task and
 * closes the socket once that task ends; each Start call accepts a single connection.
 * HandleListening decodes each read and passes it to HandleSocketRequest, along with a callback
 * that encodes and writes the reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Integrate.SharedFunctions
{
    public abstract class TcpSocketListener : ITcpSocketListener
    {
        public abstract void HandleSocketRequest(string socketRequestData, Action<string> handleSocketResponse);

        private readonly Log _log;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly Encoding _encoding;
        private TcpListener _listener;

        public TcpSocketListener(Log log, IPEndPoint ipEndpoint, CancellationTokenSource cancellationTokenSource = null, Encoding encoding = null)
        {
            _log = log;
            _cancellationTokenSource = cancellationTokenSource ?? new CancellationTokenSource();
            _encoding = encoding ?? Encoding.ASCII;
            _listener = new TcpListener(ipEndpoint);
        }

        public void Start()
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            try
            {
                _listener.Start();

                // Blocking
                var socket = _listener.AcceptSocket();
                var networkStream = new NetworkStream(socket);
                var requestBuffer = new byte[socket.ReceiveBufferSize];
                var task = new Task(() => { HandleListening(socket, networkStream, requestBuffer); },
                    _cancellationTokenSource.Token);
                task.Start();
                // ContinueWith runs whether the task finishes, faults or is cancelled, so the
                // socket is closed in every case.
                task.ContinueWith(_ => { socket.Close(); });
            }
            catch (SocketException se)
            {
                _log.LogError("TcpSocketListener : Start", $"Socket connection failed: {se}");
            }
            catch (Exception e)
            {
                _log.LogError("TcpSocketListener : Start", $"Unknown exception thrown attempting to set up a socket listener: {e}");
            }
        }

        public void Terminate()
        {
            // Start sees cancellation only on its next call. The read loop sees it only after a
            // pending Read returns.
            _cancellationTokenSource.Cancel();
        }

        private void HandleListening(Socket socket, NetworkStream networkStream, byte[] requestBuffer)
        {
            int bytesRead;
            // Each Read delivers at most ReceiveBufferSize bytes, which are handed over as one
            // request string. The loop ends when the peer closes (Read returns 0), when the socket
            // disconnects, or when cancellation is requested.
            while (socket.Connected && (bytesRead = networkStream.Read(requestBuffer, 0, requestBuffer.Length)) > 0 && !_cancellationTokenSource.IsCancellationRequested)
            {
                Action<string> handleSocketResponse = (responseString) =>
                {
                    var outputData = _encoding.GetBytes(responseString);
                    networkStream.Write(outputData, 0, outputData.Length);
                };
                HandleSocketRequest(_encoding.GetString(requestBuffer, 0, bytesRead), handleSocketResponse);
            }
        }
    }
}
