/*
 * Sends one text message over TCP and returns the reply, opening a fresh connection for every
 * call. SendMessage connects through Init when no connected client exists, writes the encoded
 * message and reads the reply. It then closes both the stream and the client in finally, so the
 * next call always reconnects. Failures are logged and yield an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Integrate.SharedFunctions
{
    public abstract class TcpSocketClient : ITcpSocketClient
    {
        private readonly Log _log;
        private readonly IPEndPoint _ipEndPoint;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly Encoding _encoding;
        protected TcpClient TcpClient;

        public TcpSocketClient(Log log, IPEndPoint ipEndPoint,
            CancellationTokenSource cancellationTokenSource = null, Encoding encoding = null)
        {
            _log = log;
            _ipEndPoint = ipEndPoint;
            // Without a caller token, Init stops only on its retry count. The encoding defaults to
            // ASCII for both sending and decoding.
            _cancellationTokenSource = cancellationTokenSource ?? new CancellationTokenSource();
            _encoding = encoding ?? Encoding.ASCII;
        }

        public string SendMessage(string message)
        {
            NetworkStream stream = null;
            var response = string.Empty;

            try
            {
                if (TcpClient?.Client == null || !TcpClient.Connected)
                {
                    // Up to five connection attempts. If all fail the client stays unconnected,
                    // and the else branch below throws a SocketException, which is caught and
                    // logged.
                    Init(5);
                }

                if (TcpClient.Connected)
                {
                    // Blocking
                    stream = TcpClient.GetStream();
                    var inputData = _encoding.GetBytes(message);
                    stream.Write(inputData, 0, inputData.Length);

                    var bytesRead = 0;
                    var readBuffer = new byte[1024];
                    var received = new MemoryStream();
                    // The first Read blocks until the peer sends something. The loop then keeps
                    // reading 1024-byte chunks only while more bytes are already buffered, and
                    // stops when a read returns zero.
                    do
                    {
                        bytesRead = stream.Read(readBuffer, 0, readBuffer.Length);
                        received.Write(readBuffer, 0, bytesRead);
                    }
                    while (bytesRead > 0 && stream.DataAvailable);
                    response = _encoding.GetString(received.ToArray());
                }
                else
                {
                    throw new SocketException();
                }
            }
            catch (SocketException se)
            {
                _log.LogError("TcpSocketListener : SendMessage", $"Could not establish a socket connection with Integrate Manager {se}");
            }
            catch (Exception e)
            {
                _log.LogError("TcpSocketListener : SendMessage", $"Exception thrown attempting to send message via TCP {e}");
            }
            finally
            {
                // For some reason we need to close the stream and TcpClient for communication that spans over multiple app communication
                stream?.Close();
                TcpClient?.Close();
            }

            return response;
        }

        public void Stop()
        {
            TcpClient?.Close();
            TcpClient?.Dispose();
        }

        private void Init(int retries = 10)
        {
            // Each call replaces TcpClient with a new instance. Attempts follow each other without
            // delay and stop on success, on cancellation, or after the given number of failures,
            // e.g. retries 5 gives at most five Connect calls.
            TcpClient = new TcpClient();
            var tries = 0;
            while (!TcpClient.Connected && !_cancellationTokenSource.IsCancellationRequested && tries < retries)
            {
                try
                {
                    TcpClient.Connect(_ipEndPoint);
                    break;
                }
                catch (Exception e)
                {
                    _log.LogError("TcpSocketClient : Init", $"Could not connect to TCP client. Exception: {e}");
                    tries++;
                }
            }
        }
    }
}
