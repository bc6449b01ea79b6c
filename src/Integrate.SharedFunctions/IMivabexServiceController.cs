/*
 * Declares control of services by process name: start, stop and restart as tasks, with timeouts in
 * seconds and optional delays. It also has a start variant named for throwing, plus listing of
 * service names and statuses.
 */
using System.Threading.Tasks;
using Integrate.SharedFunctions;
using Integrate.SharedSchemas.ServiceManagement;

namespace Integrate.SharedFunctions
{
    public interface IMivabexServiceController
    {
        Task RestartService(string processName, int delayServiceRestartSeconds = 0, double maxTimeoutSeconds = 60);
        Task StartService(string processName, double maxTimeoutSeconds = 60);
        Task StartServiceWithException(string processName, double maxTimeoutSeconds = 60);
        Task StopService(string processName, int delayServiceRestartSeconds = 0);
        string[] GetAllMivabexServices();
        LIServiceObject[] GetAllMivabexServiceStatuses();
    }
}
