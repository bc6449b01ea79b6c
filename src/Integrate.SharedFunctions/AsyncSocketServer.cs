/*
 * Runs a TCP listener that accepts one connection at a time in a blocking loop, reads each
 * client's bytes asynchronously as ASCII text, and hands the assembled text to a subclass's
 * ParseReceivedMessage. StartListening posts an accept and blocks on the static serviceStop event.
 * AcceptCallback sets that event so the loop can post the next accept, then starts the read chain.
 * ReadCallback keeps reading while bytes remain available, then parses. Stop cancels the token and
 * sets the event to release the blocked loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Integrate.SharedFunctions
{
    public abstract class AsyncSocketServer
    {
        /// <summary>
        /// Either constructor supplies this token. The accept loop and AcceptCallback both check
        /// it, and Stop cancels it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public Log RunningLog { get; set; }
        /// <summary>
        /// Static, so every server instance in the process shares one accept signal, and a Reset or
        /// Set from one server affects all the others.
        /// </summary>
        public static ManualResetEvent serviceStop = new ManualResetEvent(false);


        /// <summary>
        /// Leaves RunningLog null, so RunningLog must be assigned before StartListening, which logs
        /// unconditionally.
        /// </summary>
        public AsyncSocketServer()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public AsyncSocketServer(Log log, CancellationTokenSource cancellationTokenSource)
        {
            RunningLog = log;
            _cancellationTokenSource = cancellationTokenSource;
        }

        public void StartListening(int listenerPort)
        {
            IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, listenerPort);
            Socket socketListener = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                socketListener.Bind(ipEndPoint);
                socketListener.Listen(10);

                RunningLog.LogMessage("AsyncSocketServer", "Started with: " + IPAddress.Any + " on port: " + listenerPort);

                while (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    // Reset comes before BeginAccept so that WaitOne blocks until this accept's
                    // callback or Stop sets the event. This keeps at most one accept outstanding
                    // at a time.
                    serviceStop.Reset();
                    socketListener.BeginAccept(new AsyncCallback(AcceptCallback), socketListener);
                    serviceStop.WaitOne();
                }
            }
            catch (Exception e)
            {
                RunningLog.LogError("AsyncSocketServer", "Unexpected exception " + e);
            }
            finally
            {
                socketListener.Close();
            }
        }

        public void AcceptCallback(IAsyncResult ar)
        {
            // Set first, even when cancelled, so the listening loop wakes and either posts the
            // next accept or exits.
            serviceStop.Set();
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            Socket socketListener = (Socket)ar.AsyncState;
            Socket socketHandler = socketListener.EndAccept(ar);

            RunningLog.LogMessageWithExtraSeparator("AsyncSocketServer", "** Connection Received **");

            StateObject so = new StateObject
            {
                ClientSocket = socketHandler,
                Buffer = new byte[socketListener.ReceiveBufferSize]
            };
            // The StateObject carries the socket, a buffer sized to the listener's
            // ReceiveBufferSize and the growing text through every ReadCallback.
            socketHandler.BeginReceive(so.Buffer, 0, socketListener.ReceiveBufferSize, 0, new AsyncCallback(ReadCallback), so);
        }

        public void ReadCallback(IAsyncResult ar)
        {
            string content = string.Empty;

            try
            {
                StateObject so = (StateObject)ar.AsyncState;
                Socket socketHandler = so.ClientSocket;

                byte[] buffer = so.Buffer;

                int length = socketHandler.EndReceive(ar);
                if (length > 0)
                {
                    so.ReceivedMessage.Append(Encoding.ASCII.GetString(buffer, 0, length));
                    // Bytes already waiting mean the message is treated as incomplete: the next
                    // read fills the same buffer, appends, and this call returns. Once nothing is
                    // waiting, the accumulated text counts as the whole message.
                    if (socketHandler.Available > 0)
                    {
                        socketHandler.BeginReceive(buffer, 0, buffer.Length, 0, new AsyncCallback(ReadCallback), so);
                        return;
                    }

                    content = so.ReceivedMessage.ToString();

                    // The socket is not closed here on success; ParseReceivedMessage receives it
                    // and decides what to reply and when to close.
                    ParseReceivedMessage(socketHandler, content);
                }
                else
                {
                    // A zero-byte read means the client closed its side, so the socket is closed
                    // without parsing.
                    RunningLog.LogMessage("AsyncSocketServer", "Empty message received. No data to be parsed.");
                    socketHandler.Close();
                }
            }
            catch (SocketException e)
            {
                RunningLog.LogError("AsyncSocketServer", "SocketException " + e);
                ((StateObject)ar.AsyncState).ClientSocket.Close();
            }
            catch (Exception e)
            {
                RunningLog.LogError("AsyncSocketServer", "Unexpected exception " + e);
                ((StateObject)ar.AsyncState).ClientSocket.Close();
            }
        }

        protected abstract void ParseReceivedMessage(Socket socketHandler, string socketReceivedString);

        public void Stop()
        {
            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
            }

            // Setting the event releases WaitOne so the loop sees the cancelled token and reaches
            // the finally that closes the listener.
            serviceStop.Set();
        }
    }
}
