/*
 * Runs each socket helper on loopback, with a port chosen per test instance. Servers start on
 * background threads and may not be listening yet, so first messages are retried until a reply or
 * datagram arrives. The TCP handlers here send one reply and then close, so each message uses its
 * own connection. Stopping is checked by joining the listening thread within a time limit.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class SocketTests
    {
        private readonly Log _log = TestLog.New();
        private readonly int _port = TestLog.FreePort();

        /// <summary>
        /// Fixes the client's endpoint to loopback on the given port.
        /// </summary>
        private class Client : TcpSocketClient
        {
            public Client(Log log, int port) : base(log, new IPEndPoint(IPAddress.Loopback, port)) { }
        }

        private class EchoServer : BaseSocketServer
        {
            public void Start(int port) => StartSocketListener(port);

            /// <summary>
            /// The text fail throws here, to show that a parser exception is logged and does not
            /// stop the server from taking the next connection.
            /// </summary>
            protected override void ParseReceivedMessage(Socket socketHandler, string socketReceivedString)
            {
                if (socketReceivedString == "fail")
                {
                    throw new InvalidOperationException("parser failed");
                }

                socketHandler.Send(Encoding.ASCII.GetBytes("echo " + socketReceivedString));
                socketHandler.Close();
            }
        }

        private class AsyncEchoServer : AsyncSocketServer
        {
            public AsyncEchoServer(Log log) : base(log, new CancellationTokenSource()) { }

            protected override void ParseReceivedMessage(Socket socketHandler, string socketReceivedString)
            {
                socketHandler.Send(Encoding.ASCII.GetBytes("async " + socketReceivedString));
                // Closing ends the stream, which lets the raw reader in the async test finish
                // ReadToEnd with the whole reply.
                socketHandler.Close();
            }
        }

        private class EchoListener : TcpSocketListener
        {
            public EchoListener(Log log, int port, CancellationTokenSource cancellation)
                : base(log, new IPEndPoint(IPAddress.Loopback, port), cancellation) { }

            public override void HandleSocketRequest(string socketRequestData, Action<string> handleSocketResponse)
            {
                handleSocketResponse("listener " + socketRequestData);
            }
        }

        private class Receiver : UdpReceiver
        {
            /// <summary>
            /// A blocking collection lets the test thread wait for datagrams with a timeout while
            /// the receiver adds them from its own thread.
            /// </summary>
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

            public Receiver(Log log, int port, CancellationTokenSource cancellation = null)
                : base(log, new IPEndPoint(IPAddress.Loopback, port), cancellation) { }

            public override void HandleResponse(string response) => Received.Add(response);
        }

        private static string SendOnceUp(Client client, string message)
        {
            var reply = client.SendMessage(message);
            // A client gets an empty reply when nothing is listening. So this retries up to 50
            // times, 100 ms apart, for about 5 seconds in all, while the server thread binds.
            for (var i = 0; i < 50 && reply == ""; i++)
            {
                Thread.Sleep(100);
                reply = client.SendMessage(message);
            }

            return reply;
        }

        private static Thread Background(ThreadStart start)
        {
            // Background threads do not keep the process alive if a server never returns.
            var thread = new Thread(start) { IsBackground = true };
            thread.Start();
            return thread;
        }

        [Fact]
        public void BaseSocketServerAnswersEachConnection()
        {
            var log = TestLog.New(out var app);
            Background(() => new EchoServer { RunningLog = log }.Start(_port));
            var client = new Client(log, _port);

            Assert.Equal("echo first", SendOnceUp(client, "first"));
            Assert.Equal("echo second", client.SendMessage("second"));
            using (var failing = new TcpClient("127.0.0.1", _port))
            {
                failing.GetStream().Write(Encoding.ASCII.GetBytes("fail"));
                // The pause lets the server read fail and run the throwing parser before this
                // connection closes.
                Thread.Sleep(500);
            }
            Assert.Equal("echo after a failure", SendOnceUp(client, "after a failure"));
            // The parser failure must appear in the log, and no Address already in use error may
            // be logged with it.
            Assert.DoesNotContain("Address already in use", TestLog.WaitFor(app, "parser failed"));
        }

        [Fact]
        public void AsyncSocketServerAnswersEachConnectionUntilStopped()
        {
            var server = new AsyncEchoServer(_log);
            var listening = Background(() => server.StartListening(_port));
            var client = new Client(_log, _port);

            Assert.Equal("async first", SendOnceUp(client, "first"));
            Assert.Equal("async second", client.SendMessage("second"));
            // Sending 300000 characters on one raw connection, with a 4 MiB send buffer, checks
            // that a long message and its echoed reply arrive whole.
            var large = new string('m', 300000);
            using (var raw = new TcpClient("127.0.0.1", _port) { SendBufferSize = 4194304 })
            {
                raw.GetStream().Write(Encoding.ASCII.GetBytes(large));
                Assert.Equal("async " + large, new System.IO.StreamReader(raw.GetStream()).ReadToEnd());
            }
            server.Stop();
            // Stop must make StartListening return, and the join fails the test if it has not done
            // so within 10 seconds.
            Assert.True(listening.Join(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void TcpSocketListenerAnswersAndOutlivesAClosedClient()
        {
            var cancellation = new CancellationTokenSource();
            var listener = new EchoListener(_log, _port, cancellation);
            Background(() =>
            {
                // Start is called again each time it returns, until the token is cancelled.
                while (!cancellation.IsCancellationRequested)
                {
                    listener.Start();
                }
            });
            var client = new Client(_log, _port);

            Assert.Equal("listener one", SendOnceUp(client, "one"));
            Assert.Equal("listener two", client.SendMessage("two"));
            // The pause checks that the listener still answers after the previous connection has
            // closed.
            Thread.Sleep(500);
            Assert.Equal("listener three", client.SendMessage("three"));
            listener.Terminate();
        }

        [Fact]
        public void ANotListeningServerGivesAnEmptyReply()
        {
            // No server was started on this port, so the client is expected to return an empty
            // string instead of throwing.
            Assert.Equal("", new Client(_log, _port).SendMessage("nobody there"));
        }

        [Fact]
        public void EachDatagramReachesHandleResponseUntilStopped()
        {
            var receiver = new Receiver(_log, _port);
            var receiving = Background(receiver.Start);
            using var sender = new UdpClient();

            // Pings repeat until one arrives, because the receiver may not be bound yet. Pong is
            // then sent once.
            for (var i = 0; i < 50 && receiver.Received.Count == 0; i++)
            {
                sender.Send(Encoding.ASCII.GetBytes("ping"), 4, new IPEndPoint(IPAddress.Loopback, _port));
                Thread.Sleep(100);
            }
            sender.Send(Encoding.ASCII.GetBytes("pong"), 4, new IPEndPoint(IPAddress.Loopback, _port));

            Assert.True(receiver.Received.TryTake(out var first, 5000));
            Assert.Equal("ping", first);
            // Pings from the loop can still arrive after the first one is taken, so extra ones are
            // skipped until pong comes.
            string second;
            do
            {
                Assert.True(receiver.Received.TryTake(out second, 5000));
            }
            while (second == "ping");
            Assert.Equal("pong", second);
            receiver.Stop();
            Assert.True(receiving.Join(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void StopEndsAReceiverWhoseCancellationIsTheCallers()
        {
            var receiver = new Receiver(_log, _port, new CancellationTokenSource());
            var receiving = Background(receiver.Start);
            // The pause lets Start begin receiving before Stop is called.
            Thread.Sleep(500);

            receiver.Stop();

            Assert.True(receiving.Join(TimeSpan.FromSeconds(10)));
        }
    }
}
