/*
 * Repeatedly broadcasts a JSON UDP announcement with the app name, the current port and the site
 * ids from the global settings, so each message reflects the settings at send time. Each pass
 * holds the shared IntegrateServiceMonitor lock, sends through a fresh UdpClient, then waits on
 * that lock for the transmission delay. The loop ends when the cancellation source is cancelled
 * through Terminate or when StopThreads is set. Send failures are logged and the loop carries on.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Integrate.SharedSchemas.Udp;
using Newtonsoft.Json;

namespace Integrate.SharedFunctions
{
    public class SharedUdpAnnouncer
    {
        private readonly Log _log;
        private readonly BaseGlobalSettings _globalSettings;
        private readonly int _broadcastPort;
        private readonly string _appName;
        private readonly CancellationTokenSource _cancellationTokenSource;

        public SharedUdpAnnouncer(int broadcastPort, string appName, Log log, BaseGlobalSettings globalSettings, CancellationTokenSource cancellationTokenSource = null)
        {
            _log = log;
            _globalSettings = globalSettings;
            _broadcastPort = broadcastPort;
            _appName = appName;
            // Without a supplied source, the announcer owns a private one, so only Terminate can
            // cancel it.
            if (cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }
            else
            {
                _cancellationTokenSource = cancellationTokenSource;
            }
        }

        public void Start()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {

                lock (IntegrateServiceMonitor.Instance.LockObject)
                {
                    using (var udpSocket = new UdpClient())
                    {
                        try
                        {
                            var broadcastEP = new IPEndPoint(Constants.BroadcastAddress, _broadcastPort);
                            var announceMessage = new UdpMessage
                            {
                                Type = _appName,
                                Port = _globalSettings.GetPort(),
                                Sites = _globalSettings.GetSites().Select(s => s.SiteId).ToArray()
                            };
                            var datagram = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(announceMessage));
                            udpSocket.Send(datagram, datagram.Length, broadcastEP);
                        }
                        catch (Exception ex)
                        {
                            _log.LogMessage(Environment.NewLine + "SharedUdpAnnouncer :: Exception: " + ex.Message);
                        }
                    }

                    // Monitor.Wait must be called while holding the lock. It releases the lock for
                    // the delay, letting other threads take it, and returns early if another
                    // thread pulses the lock object. The StopThreads check follows, so a pulse
                    // paired with that flag ends the loop without sending again.
                    Monitor.Wait(IntegrateServiceMonitor.Instance.LockObject, TimeSpan.FromMilliseconds(Constants.UdpAnnouncerTransmissionDelay));
                    if (IntegrateServiceMonitor.Instance.StopThreads)
                    {
                        break;
                    }
                }
            }
        }

        public void Terminate()
        {
            _cancellationTokenSource.Cancel();
        }
    }
}
