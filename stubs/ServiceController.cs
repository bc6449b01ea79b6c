// Stand-in for the Windows Service Control Manager, used off Windows in place of the
// System.ServiceProcess.ServiceController package, which only throws there. It holds a table
// of services in this process, with only what MivabexServiceController calls; Install stands
// for installing a service and is called only by the tests. A name not in the table is refused
// with the ArgumentException that MivabexServiceController.GetService turns into "Failed to find service".
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4
    }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        private static readonly Dictionary<string, string> DisplayNames = new Dictionary<string, string>();
        private static readonly Dictionary<string, ServiceControllerStatus> States = new Dictionary<string, ServiceControllerStatus>();

        /// <summary>
        /// Throws on an unknown name here; the real constructor accepts it and throws
        /// InvalidOperationException on first query.
        /// </summary>
        public ServiceController(string name)
        {
            lock (States)
            {
                if (!States.ContainsKey(name))
                {
                    throw new ArgumentException($"Service {name} was not found.");
                }
            }

            ServiceName = name;
        }

        public string ServiceName { get; }

        public string DisplayName
        {
            get { lock (States) { return DisplayNames[ServiceName]; } }
        }

        public ServiceControllerStatus Status
        {
            get { lock (States) { return States[ServiceName]; } }
        }

        public static void Install(string name, string displayName)
        {
            lock (States)
            {
                DisplayNames[name] = displayName;
                States[name] = ServiceControllerStatus.Stopped;
            }
        }

        public static ServiceController[] GetServices()
        {
            lock (States)
            {
                return States.Keys.Select(name => new ServiceController(name)).ToArray();
            }
        }

        public void Dispose()
        {
        }

        public void Start()
        {
            // Goes straight to Running; the real Start may return while still StartPending.
            Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (clock.Elapsed > timeout)
                {
                    throw new TimeoutException($"Service {ServiceName} did not reach {desiredStatus} in {timeout}.");
                }

                Thread.Sleep(10);
            }
        }

        private void Change(ServiceControllerStatus from, ServiceControllerStatus to)
        {
            lock (States)
            {
                if (States[ServiceName] != from)
                {
                    throw new InvalidOperationException($"Service {ServiceName} is {States[ServiceName]}, not {from}.");
                }

                States[ServiceName] = to;
            }
        }
    }
}
