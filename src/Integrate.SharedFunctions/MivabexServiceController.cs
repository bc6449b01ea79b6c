/*
 * Starts, stops, restarts and lists Windows services through ServiceController, running each state
 * change on a thread-pool task. Each operation opens a controller with GetService, waits out
 * transitional states with HandleWaitForStatus, then issues Start or Stop. Both go through
 * wrappers that turn library exceptions into MivabexServiceException. A shared cancellation token,
 * checked just before each Start or Stop, makes operations skip that action once cancelled. The
 * listing methods pick services whose display name contains Mivabex.
 */
using Integrate.SharedFunctions.Exceptions;
using Integrate.SharedSchemas.ServiceManagement;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Integrate.SharedFunctions
{
    public class MivabexServiceController : IMivabexServiceController
    {
        private readonly Log _log;
        /// <summary>
        /// Shared by all operations. Cancelling it skips later Start and Stop calls, but a
        /// WaitForStatus already in progress runs to its own timeout.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public MivabexServiceController(Log log, CancellationTokenSource cancellationTokenSource)
        {
            _log = log;
            // A null source is replaced by a private one that nothing outside this class can
            // cancel.
            _cancellationTokenSource = cancellationTokenSource == null ? new CancellationTokenSource() : cancellationTokenSource;
        }

        /// <summary>
        /// Failures are only logged; the returned task still completes normally.
        /// </summary>
        public Task StartService(string processName, double maxTimeoutSeconds = 60)
        {
            return StartServiceInternal(processName, maxTimeoutSeconds, false);
        }

        /// <summary>
        /// Same as StartService, except that a failure faults the returned task with the original
        /// exception, so awaiting it rethrows.
        /// </summary>
        public Task StartServiceWithException(string processName, double maxTimeoutSeconds = 60)
        {
            return StartServiceInternal(processName, maxTimeoutSeconds, true);
        }

        public Task StopService(string processName, int delayServiceRestartSeconds = 0)
        {
            // Failures inside the try, including a service that ends in a state other than
            // Stopped, are caught and logged, so the task completes normally and the log is the
            // only record of failure.
            return Task.Run(() =>
            {
                _log.DebugLogMessage("MivabexServiceController : StopService", $"Attempting to stop service: {processName}");

                try
                {
                    using var controller = GetService(processName);

                    // If the service is pending on startup then we need to wait until it is running
                    if (controller.Status == ServiceControllerStatus.StartPending)
                    {
                        _log.DebugLogMessage("MivabexServiceController : StopService", $"{processName} is pending, waiting for service to start.");
                        // Waits up to the default 60 seconds; a timeout throws and lands in the
                        // catch below.
                        HandleWaitForStatus(controller, ServiceControllerStatus.Running);
                    }

                    // With cancellation requested, the stop is skipped, so a running service falls
                    // through to the check below and is reported as not stopped.
                    if (controller.Status == ServiceControllerStatus.Running && !_cancellationTokenSource.IsCancellationRequested)
                    {
                        _log.DebugLogMessage("MivabexServiceController : StopService", $"Attempting to stop {processName}.");
                        HandleStopService(controller);
                        HandleWaitForStatus(controller, ServiceControllerStatus.Stopped);
                    }

                    // Any status other than Stopped, such as Running after a cancelled stop,
                    // raises an exception that the catch below only logs.
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        throw new MivabexServiceException($"Could not stop service {processName}.", _log, nameof(StopService));
                    }
                }
                catch (Exception e)
                {
                    _log.LogError("MivabexServiceController : StopService", $"Exception thrown attempting to stop service: {processName}. Exception: {e}");
                    return;
                }

                _log.LogMessage("MivabexServiceController : StopService", $"Service {processName} stopped successfully.");
            });
        }

        public Task RestartService(string processName, int delayServiceRestartSeconds = 0, double maxTimeoutSeconds = 60)
        {
            return Task.Run(() =>
            {
                // Unlike StopService, this task has no catch: exceptions from GetService or the
                // wrappers fault the returned task. Stop-phase waits use the 60-second default,
                // and only start-phase waits use maxTimeoutSeconds. The token passed to Task.Run
                // only prevents the task from starting if it is already cancelled.
                using var controller = GetService(processName);
                   
                if (controller == null)
                {
                    _log.LogError("MivabexServiceController : StopService", $"Could not find service: {processName}.");
                    return;
                }

                _log.DebugLogMessage("MivabexServiceController : StopService", $"Attempting to stop service: {processName}");
                
                // If the service is pending on startup then we need to wait until it is running
                if (controller.Status == ServiceControllerStatus.StartPending)
                {
                    HandleWaitForStatus(controller, ServiceControllerStatus.Running);
                }

                if (controller.Status == ServiceControllerStatus.Running && !_cancellationTokenSource.IsCancellationRequested)
                {
                    HandleStopService(controller);
                    HandleWaitForStatus(controller, ServiceControllerStatus.Stopped);
                }

                if (controller.Status == ServiceControllerStatus.Stopped)
                {
                    _log.DebugLogMessage("MivabexServiceController : StopService", $"Service {processName} stopped successfully.");
                }
                else
                {
                    _log.LogError("MivabexServiceController : StopService", $"Could not stop service: {processName}.");
                    return;
                }

                // A value of 0 means no pause; a negative value makes Thread.Sleep throw
                // ArgumentOutOfRangeException, faulting the task.
                Thread.Sleep(TimeSpan.FromSeconds(delayServiceRestartSeconds));
                _log.DebugLogMessage("MivabexServiceController : StartService", $"Attempting to start service: {processName}");
                
                // If the service is Running or StartPending at this point, the code waits for
                // Stopped before issuing Start.
                if (controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.StartPending)
                {
                    HandleWaitForStatus(controller, ServiceControllerStatus.Stopped, maxTimeoutSeconds);
                }

                if (controller.Status == ServiceControllerStatus.Stopped && !_cancellationTokenSource.IsCancellationRequested)
                {
                    HandleStartService(controller);
                    HandleWaitForStatus(controller, ServiceControllerStatus.Running, maxTimeoutSeconds);
                }

                if (controller.Status == ServiceControllerStatus.Running)
                {
                    _log.LogMessage("MivabexServiceController : StopService", $"Service {processName} restarted successfully.");
                }
                else
                {
                    _log.LogError("MivabexServiceController : StopService", $"Could not restart service: {processName}.");
                }

            }, _cancellationTokenSource.Token);
        }
        
        /// <summary>
        /// DisplayName is matched with a case-sensitive substring test, but the names returned are
        /// ServiceName, which can differ from the display name.
        /// </summary>
        public string[] GetAllMivabexServices()
        {
            var mivabexServices = new List<string>();

            var services = ServiceController.GetServices();
            
            foreach (var service in services)
            {
                if (service.DisplayName.Contains("Mivabex")) mivabexServices.Add(service.ServiceName);
            }

            return mivabexServices.ToArray();
        }

        /// <summary>
        /// Uses the same display-name filter. Only Running counts as online, so StartPending,
        /// Paused or Stopped all report Offline; Port, Version, Problem and Action are always 0,
        /// empty or false.
        /// </summary>
        public LIServiceObject[] GetAllMivabexServiceStatuses()
        {
            var response = new List<LIServiceObject>();
            var services = ServiceController.GetServices();

            foreach (var service in services)
            {
                if (service.DisplayName.Contains("Mivabex"))
                {
                    response.Add(new LIServiceObject()
                    {
                        Name = service.ServiceName,
                        State = service.Status == ServiceControllerStatus.Running,
                        Port = 0,
                        Version = string.Empty,
                        Problem = false,
                        Action = false,
                        Status = service.Status == ServiceControllerStatus.Running ? "Online" : "Offline"
                    });
                }
            }

            return response.ToArray();
        }

        /// <summary>
        /// Only an ArgumentException from the constructor is wrapped, tagged with
        /// nameof(StartService) whichever operation called. Otherwise a new controller is returned,
        /// never null.
        /// </summary>
        private ServiceController GetService(string processName)
        {
            try
            {
                return new ServiceController(processName);
            }
            catch (ArgumentException e)
            {
                throw new MivabexServiceException("Failed to find service: " + processName, e, _log, nameof(StartService));
            }
        }

        private Task StartServiceInternal(string processName, double maxTimeoutSeconds, bool throwExceptionOnError)
        {
            return Task.Run(() =>
            {
                // A service already Running or StartPending is not left as it is: the task waits
                // up to maxTimeoutSeconds for Stopped and only then starts it. A service that
                // stays running therefore ends in a wrapped timeout.
                try
                {
                    _log.DebugLogMessage("MivabexServiceController : StartServiceInternal", $"Attempting to start service: {processName}");
                    using var controller = GetService(processName);

                    if (controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.StartPending)
                    {
                        _log.DebugLogMessage("MivabexServiceController : StartServiceInternal", $"{processName} is still running. Waiting for {processName} to stop.");
                        HandleWaitForStatus(controller, ServiceControllerStatus.Stopped, maxTimeoutSeconds);
                    }

                    // If the wait ended in another state, or cancellation is requested, Start is
                    // skipped.
                    if (controller.Status == ServiceControllerStatus.Stopped && !_cancellationTokenSource.IsCancellationRequested)
                    {
                        _log.DebugLogMessage("MivabexServiceController : StartServiceInternal", $"{processName} is ready to be started. Attempting to start {processName}.");
                        HandleStartService(controller);
                        HandleWaitForStatus(controller, ServiceControllerStatus.Running, maxTimeoutSeconds);
                    }
                }
                catch (MivabexServiceException e)
                {
                    _log.LogError("MivabexServiceController : StartServiceInternal", $"Exception thrown attempting to start service: {processName}. Exception: {e}");

                    if (throwExceptionOnError == true)
                    {
                        // A bare throw keeps the original exception and stack, so the faulted task
                        // carries it.
                        throw;
                    }
                }
                catch (Exception e)
                {
                    _log.LogError("MivabexServiceController : StartServiceInternal", $"Unknown exception thrown whilst attempting to start service: {processName}. Exception: {e}");
                    
                    if (throwExceptionOnError == true)
                    {
                        throw;
                    }
                }

                _log.LogMessage("MivabexServiceController : StartServiceInternal", $"Service {processName} started successfully.");
            });
        }

        /// <summary>
        /// Converts Win32Exception and InvalidOperationException from Start into
        /// MivabexServiceException and reads Status for the message; other exceptions pass through
        /// unchanged.
        /// </summary>
        private void HandleStartService(ServiceController controller)
        {
            try
            {
                controller.Start();
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new MivabexServiceException($"Exception thrown starting service. Service Status: {controller.Status}", e, _log, nameof(HandleStartService));
            }
            catch (System.InvalidOperationException e)
            {
                throw new MivabexServiceException($"Exception thrown starting service. Service Status: {controller.Status}", e, _log, nameof(HandleStartService));
            }
        }

        /// <summary>
        /// Mirrors HandleStartService, but for Stop.
        /// </summary>
        private void HandleStopService(ServiceController controller)
        {
            try
            {
                controller.Stop();
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new MivabexServiceException($"Exception thrown starting service. Service Status: {controller.Status}", e, _log, nameof(HandleStopService));
            }
            catch (System.InvalidOperationException e)
            {
                throw new MivabexServiceException($"Exception thrown starting service. Service Status: {controller.Status}", e, _log, nameof(HandleStopService));
            }
        }

        /// <summary>
        /// Blocks the task's thread until the status matches or the timeout passes. The library's
        /// TimeoutException and InvalidEnumArgumentException become MivabexServiceException
        /// carrying the timeout and current status; e.g. timeout 60 on a service stuck in
        /// StopPending throws after about 60 seconds.
        /// </summary>
        private void HandleWaitForStatus(ServiceController controller, ServiceControllerStatus status, double timeout = 60)
        {
            try
            {
                controller.WaitForStatus(status, TimeSpan.FromSeconds(timeout));
            }
            catch (System.ComponentModel.InvalidEnumArgumentException e)
            {
                throw new MivabexServiceException($"Invalid argument: Status was not a valid enum value of ServiceControllerStatus", e, _log, nameof(HandleWaitForStatus));
            }
            catch (System.ServiceProcess.TimeoutException e)
            {
                throw new MivabexServiceException($"Service timeout Exception: Max timeout ({timeout} seconds) exceeded. Service Status: {controller.Status}", e, _log, nameof(HandleWaitForStatus));
            }
        }
    }
}
