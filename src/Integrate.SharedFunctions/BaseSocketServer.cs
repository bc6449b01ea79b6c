/*
 * Runs a blocking TCP listener for subclasses. For each accepted connection, the first received
 * chunk is decoded as ASCII and handed, with its socket, to the subclass's ParseReceivedMessage;
 * empty reads are only logged. Any exception ends the listener, which is then closed, logged and
 * rebuilt by the outer loop. StartSocketListener therefore never returns and should run on its own
 * thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Integrate.SharedFunctions
{
    public abstract class BaseSocketServer
    {
        public Log RunningLog { get; set; }

        protected abstract void ParseReceivedMessage(Socket socketHandler, string socketReceivedString);
        protected void StartSocketListener(int listenerPort)
        {
            while (true)
            {
                Socket serverSocket = null;
                try
                {
                    var localEP = new IPEndPoint(IPAddress.Any, listenerPort);

                    serverSocket = new Socket(localEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    serverSocket.Bind(localEP);
                    // Sets a backlog of 10 pending connections. Further clients may be refused
                    // while one is being handled, since the inner loop serves connections one at a
                    // time.
                    serverSocket.Listen(10);

                    RunningLog.LogMessage("BaseSocketServer", "Started with: " + IPAddress.Any + " on port: " + listenerPort);
                
                    while (true)
                    {
                        var handler = serverSocket.Accept();
                        var bytes = new byte[handler.ReceiveBufferSize];
                        // Only what a single Receive call returns, at most ReceiveBufferSize
                        // bytes, is parsed. The base never closes handler, so replying and closing
                        // are left to ParseReceivedMessage.
                        var received = handler.Receive(bytes);
                        var stringReceived = Encoding.ASCII.GetString(bytes, 0, received);
                        stringReceived.Replace(" ", "");
                        RunningLog.LogMessageWithExtraSeparator("BaseSocketServer", "** Connection Received **");
                        if (stringReceived != "")
                        {
                            ParseReceivedMessage(handler, stringReceived);
                        }
                        else
                        {
                            RunningLog.LogMessage("BaseSocketServer", "Empty message received. No data to be parsed.");
                        }
                    }                                    
                }
                catch (ArgumentNullException e)
                {
                    RunningLog.LogError("BaseSocketServer", "ArgumentNullException " + e);
                }
                catch (SocketException e)
                {
                    RunningLog.LogError("BaseSocketServer", "SocketException " + e);
                }
                catch (Exception e)
                {
                    RunningLog.LogError("BaseSocketServer", "Unexpected exception " + e);
                }
                // Closing frees the port before the next pass binds it again; the retry starts at
                // once, with no pause.
                serverSocket?.Close();
                RunningLog.LogError("BaseSocketServer", "Unexpected error occurred. This action will be reattempted.");
            }
        }
    }
}
