/*
 * Acts as a process-wide stop signal for worker threads: a single shared instance holds a lock
 * object and a stop flag. NotifyAllThreads sets the flag under the lock and pulses every thread
 * waiting on LockObject, so each one wakes and can read StopThreads as true. Initialize clears the
 * flag for a new run.
 */
namespace Integrate.SharedFunctions
{
    using System.Threading;
    
    public class IntegrateServiceMonitor
    {
        private static IntegrateServiceMonitor _instance = new IntegrateServiceMonitor();

        public static IntegrateServiceMonitor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IntegrateServiceMonitor();
                }
                
                return _instance;
            }
        }
     
        private readonly object _lockObject = new object();
     
        private bool _stopThreads = false;

        public void Initialize()
        {
            _stopThreads = false;
        }

        public void NotifyAllThreads()
        {
            lock (_lockObject)
            {
                _stopThreads = true;
                Monitor.PulseAll(_lockObject);
            }
        }

        public object LockObject
        {
            get { return _lockObject; }
        }

        public bool StopThreads
        {
            get { return _stopThreads; }
        }
    }
}
