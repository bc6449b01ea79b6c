/*
 * Tests the UDP senders by pointing them at a loopback listener on a free port and checking the
 * bytes it receives: the three announcers, the directed and multicast settings-XML workers, and
 * the wake-on-LAN trigger. An announcer thread keeps running until the service monitor notifies
 * it. So each announce waits for a first packet, then signals the monitor and joins the thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class BroadcastTests : IDisposable
    {
        private readonly Log _log = TestLog.New();
        private readonly UdpClient _listener;

        public BroadcastTests()
        {
            // Set first so that broadcasts land on loopback, where the listener waits.
            Constants.BroadcastAddress = IPAddress.Loopback;
            // Port 0 lets the system choose a free port, and Port reads it back for the senders.
            _listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // A 10-second timeout turns a missing packet into a SocketException instead of a hang.
            _listener.Client.ReceiveTimeout = 10000;
        }

        private int Port => ((IPEndPoint)_listener.Client.LocalEndPoint).Port;

        private byte[] Receive()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            return _listener.Receive(ref from);
        }

        public void Dispose() => _listener.Dispose();

        [Fact]
        public void AnnouncersSendTypePortAndSitesUntilTheMonitorStopsThem()
        {
            var settings = new BaseGlobalSettings();
            settings.SetPort(7471);
            settings.NewSite("site-1");
            settings.NewSite("site-2");
            string Announce(ThreadStart start)
            {
                // Called before every start, so each of the three announcers runs under a freshly
                // initialized monitor until NotifyAllThreads stops it.
                IntegrateServiceMonitor.Instance.Initialize();
                var thread = new Thread(start) { IsBackground = true };
                thread.Start();
                var message = Encoding.ASCII.GetString(Receive());
                IntegrateServiceMonitor.Instance.NotifyAllThreads();
                // Join must succeed within 10 seconds, which shows that the notify really ends the
                // announce loop.
                Assert.True(thread.Join(TimeSpan.FromSeconds(10)));
                return message;
            }

            var shared = Announce(new SharedUdpAnnouncer(Port, "Integrate.Pms", _log, settings).Start);
            var service = Announce(new ServiceUdpAnnouncer(Port, "Integrate.Pms", _log, settings, null).Announce);
            var integration = Announce(new IntegrationUdpAnnouncer(Port, "Integrate.Pms", _log, settings, null).Announce);

            // The JSON carries port 7471 and both sites from the settings, and the other two
            // announcers must send exactly the same text.
            Assert.Equal(@"{""type"":""Integrate.Pms"",""port"":7471,""sites"":[""site-1"",""site-2""]}", shared);
            Assert.Equal(shared, service);
            Assert.Equal(shared, integration);
        }

        [Fact]
        public void TerminatedAnnouncersSendNothing()
        {
            var sharedAnnouncer = new SharedUdpAnnouncer(Port, "Integrate.Pms", _log, new BaseGlobalSettings());
            var announcer = new UdpAnnouncer(Port, "Integrate.Pms", _log, new BaseGlobalSettings());
            // Cut to 500 ms because silence is the expected result here, so Receive must time out.
            _listener.Client.ReceiveTimeout = 500;

            sharedAnnouncer.Terminate();
            sharedAnnouncer.Start();
            announcer.Terminate();
            announcer.Start("announce");

            Assert.Throws<SocketException>(() => Receive());
        }

        [Fact]
        public void EnlightenXmlArrivesOnUdpPort32145()
        {
            using var player = new UdpClient(new IPEndPoint(IPAddress.Loopback, 32145));
            player.Client.ReceiveTimeout = 10000;
            var xml = new EnlightenSettingsXmlGeany(_log).Geany(5, true);
            var from = new IPEndPoint(IPAddress.Any, 0);

            new EnlightenDirectedUdpWorker("127.0.0.1", xml, _log).Start();
            var directed = Encoding.ASCII.GetString(player.Receive(ref from));
            new EnlightenMulticastUdpWorker(xml, _log).Start();
            var broadcast = Encoding.ASCII.GetString(player.Receive(ref from));

            Assert.Equal((xml, xml), (directed, broadcast));
        }

        [Fact]
        public void WakeOnLanSendsTheMagicPacketForTheMac()
        {
            // A magic packet is 6 bytes of 0xFF followed by the MAC 16 times: 6 + 16 × 6 = 102
            // bytes.
            new WolTrigger("01:23:45:67:89:AB", _log, Port).WOLgo();

            var packet = Receive();
            Assert.Equal(102, packet.Length);
            Assert.All(packet.Take(6), b => Assert.Equal(0xFF, b));
            var mac = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB };
            Assert.Equal(Enumerable.Repeat(mac, 16).SelectMany(m => m), packet.Skip(6));
        }
    }
}
