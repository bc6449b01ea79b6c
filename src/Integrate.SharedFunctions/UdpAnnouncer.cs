/*
 * Repeatedly broadcasts a fixed text message over UDP until stopped. Start blocks its caller,
 * sending one datagram per round to the broadcast address on BroadcastPort and then waiting on the
 * shared IntegrateServiceMonitor lock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Integrate.SharedFunctions
{
    public class UdpAnnouncer
    {
        protected readonly Log Log;
        protected readonly BaseGlobalSettings GlobalSettings;
        protected readonly int BroadcastPort;
        protected readonly string AppName;
        protected readonly CancellationTokenSource CancellationTokenSource;

        public UdpAnnouncer(int broadcastPort, string appName, Log log, BaseGlobalSettings globalSettings,
            CancellationTokenSource cancellationTokenSource = null)
        {
            Log = log;
            GlobalSettings = globalSettings;
            BroadcastPort = broadcastPort;
            AppName = appName;

            if (cancellationTokenSource == null)
            {
                CancellationTokenSource = new CancellationTokenSource();
            }
            else
            {
                CancellationTokenSource = cancellationTokenSource;
            }

        }

        public void Start(string message)
        {
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                // Monitor.Wait below releases this lock during the pause. A Pulse on the same
                // object by other code ends the wait early, after which StopThreads is checked.
                lock (IntegrateServiceMonitor.Instance.LockObject)
                {
                    // Each round creates a new UdpClient, which using disposes. A failed send is
                    // logged and the loop continues with the next round.
                    using (var udpClient = new UdpClient())
                    {
                        try
                        {
                            var endPoint = new IPEndPoint(Constants.BroadcastAddress, BroadcastPort);
                            var udpBuffer = Encoding.ASCII.GetBytes(message);
                            udpClient.Send(udpBuffer, udpBuffer.Length, endPoint);
                        }
                        catch (Exception e)
                        {
                            Log.LogMessage($"{Environment.NewLine}SharedUdpAnnouncer :: Exception: {e.Message}");
                        }
                    }

                    Monitor.Wait(IntegrateServiceMonitor.Instance.LockObject, TimeSpan.FromMilliseconds(Constants.UdpAnnouncerTransmissionDelay));
                    if (IntegrateServiceMonitor.Instance.StopThreads)
                        break;
                }
            }
        }

        public void Terminate()
        {
            // Start checks the token only at the top of its loop, so the current wait finishes
            // first.
            CancellationTokenSource.Cancel();
        }
    }
}
