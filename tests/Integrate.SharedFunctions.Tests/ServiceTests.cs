/*
 * Exercises MivabexServiceController against real services that each test creates: starting,
 * restarting and stopping one service, listing the Mivabex ones with their state, ignoring unknown
 * names unless the throwing start is used, and running an update through UpdateHandler. Every
 * service name ends in a per-instance id, and each listing is filtered on that id so that services
 * left by other runs do not affect the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Integrate.SharedFunctions.Exceptions;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Format N gives 32 hex digits with no hyphens. xUnit builds a new instance for each test,
        /// so each test gets its own suffix.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N");
        private readonly Log _log;
        private readonly string _app;
        private readonly MivabexServiceController _controller;

        public ServiceTests()
        {
            _log = TestLog.New(out _app);
            _controller = new MivabexServiceController(_log, null);
        }

        /// <summary>
        /// A new controller is made on each call, so each assertion reads the status at that
        /// moment.
        /// </summary>
        private static ServiceControllerStatus Status(string name) => new ServiceController(name).Status;

        [Fact]
        public async Task ServicesChangeStateAsAskedAndMivabexOnesAreListedWithStatus()
        {
            string pms = "IntegratePms" + _id, calling = "IntegrateCalling" + _id, other = "Spooler" + _id;
            ServiceController.Install(pms, "Mivabex Integrate PMS");
            ServiceController.Install(calling, "Mivabex Integrate Calling");
            ServiceController.Install(other, "Print Spooler");

            await _controller.StartService(pms);
            Assert.Equal(ServiceControllerStatus.Running, Status(pms));
            await _controller.RestartService(pms);
            Assert.Equal(ServiceControllerStatus.Running, Status(pms));
            TestLog.WaitFor(_app, $"Service {pms} restarted successfully.");
            await _controller.StopService(pms);
            Assert.Equal(ServiceControllerStatus.Stopped, Status(pms));
            await _controller.StartService(calling);

            // The Spooler service, whose display text is Print Spooler, is expected to be left
            // out. The two Mivabex services are expected back in install order.
            Assert.Equal(new[] { pms, calling }, _controller.GetAllMivabexServices().Where(n => n.EndsWith(_id)));
            var statuses = _controller.GetAllMivabexServiceStatuses().Where(s => s.Name.EndsWith(_id)).ToArray();
            // pms was stopped above and calling was started, so they are expected to map to false
            // with Offline and true with Online.
            Assert.Equal(new[] { (pms, false, "Offline"), (calling, true, "Online") }, statuses.Select(s => (s.Name, s.State, s.Status)));
        }

        [Fact]
        public async Task StartingFaultsOnlyWhenAskedToThrow()
        {
            var running = "IntegrateRunning" + _id;
            ServiceController.Install(running, "Mivabex Integrate Running");
            await _controller.StartService(running);

            // Unknown names are expected to pass silently through the plain start and stop, and to
            // throw only through StartServiceWithException.
            await _controller.StartService("Unknown" + _id);
            await _controller.StopService("Unknown" + _id);
            await Assert.ThrowsAsync<MivabexServiceException>(() => _controller.StartServiceWithException("Unknown" + _id));
            // A 0.2 second limit on a service that is already running is expected to fault with a
            // timeout. The logged text reports both the limit and the Running status.
            await Assert.ThrowsAsync<MivabexServiceException>(() => _controller.StartServiceWithException(running, 0.2));
            TestLog.WaitFor(_app, "Service timeout Exception: Max timeout (0.2 seconds) exceeded. Service Status: Running");
        }

        [Fact]
        public void InstallServiceStopsTheServiceBacksUpAndStartsItAgain()
        {
            var app = "IntegrateUpdated" + _id;
            ServiceController.Install(app, "Mivabex Integrate Updated");
            new ServiceController(app).Start();
            var folder = Directory.CreateTempSubdirectory().FullName;
            var previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                // The code's C:\Mivabex\... paths are plain names in the working folder here.
                Directory.CreateDirectory(@"C:\Mivabex\Integrate\bin\" + app + @"\");
                File.WriteAllText(Path.Combine(@"C:\Mivabex\Integrate\bin\" + app + @"\", "Old.dll"), "old binary");
                Directory.CreateDirectory(@"C:\Mivabex\Updates\" + app);

                // This is expected to stop the service, copy the bin contents into a Backups
                // folder under the app's name, and start the service again.
                new UpdateHandler(_controller, _log).InstallService(app);

                TestLog.WaitFor(_app, $"Service {app} stopped successfully.", $"Service {app} started successfully.", $"Updated and restarted {app}.", "Finished successfully");
                Assert.Equal(ServiceControllerStatus.Running, Status(app));
                Assert.Equal("old binary", File.ReadAllText(Path.Combine(@"C:\Mivabex\Backups\", app, "Old.dll")));

                // Replacing the Backups folder with a file of the same name makes the backup step
                // fail. The service must still end up running.
                Directory.Delete(@"C:\Mivabex\Backups\", true);
                File.WriteAllText(@"C:\Mivabex\Backups\", "a file where the backups go");
                new UpdateHandler(_controller, _log).InstallService(app);

                TestLog.WaitFor(_app, "Deleting and backing up files failed!");
                Assert.Equal(ServiceControllerStatus.Running, Status(app));
            }
            finally
            {
                // The working folder is process-wide, so it is put back even when an assertion
                // fails. Otherwise later tests would resolve relative paths inside the temporary
                // folder.
                Directory.SetCurrentDirectory(previous);
            }
        }
    }
}
