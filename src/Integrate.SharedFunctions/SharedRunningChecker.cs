using System;

namespace Integrate.SharedFunctions
{
    /// <summary>
    /// Contains a set of shared methods for checking and changing parameters, for shared apps.
    /// </summary>
    public class SharedRunningChecker
    {
        private readonly Log _runningLog;
        private bool _lockApt = false; // Lock Flag for various functions
        // Set default timer values by default.
        private int _patientLimiterHours = 8;
        private int _cancelledApptsLimiterHours = 13;
        // Start the limiters off at a default state.
        private DateTime _startedPatientLimiter = new DateTime(1970, 1, 1, 0, 0, 1);
        private DateTime _startedCancelledApptsLimiter = new DateTime(1970, 1, 1, 0, 0, 1);

        /// <summary>
        /// Constructor for dependency injection.
        /// </summary>
        /// <param name="log"></param>
        public SharedRunningChecker(Log log)
        {
            _runningLog = log;
        }

        /// <summary>
        /// Starts the limter timer for patients.
        /// </summary>
        public void PatientLimiterGO()
        {
            // Restarts only when inactive, so repeated calls during an active window don't push
            // the end time back.
            if (!PatientLimiterChecker())
            {
                // Start the limiter
                _startedPatientLimiter = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the Patient limiter set end time.
        /// </summary>
        public DateTime GetPatientLimiterEnd()
        {
            // For example, a start at 09:00 with 8 hours ends at 17:00. When the limiter isn't
            // started, this returns the marker date plus the hours.
            return _startedPatientLimiter.AddHours(_patientLimiterHours);
        }


        /// <summary>
        /// Returns true if the patient limiter is active. Returns false if it isn't.
        /// </summary>
        public bool PatientLimiterChecker()
        {

            // Check and see if the date is in range. If not, return false.
            if (DateTime.Now > _startedPatientLimiter.AddHours(_patientLimiterHours))
            {
                // Uses local time, so clock or daylight-saving changes move the window.
                return false;
            }

            // Check and see if the timer has been started. If the initialised date is set don't count it as having started.
            if (_startedPatientLimiter == new DateTime(1970, 1, 1, 0, 0, 1))
            {
                // Only reached when the hours are large enough that the marker date plus the hours
                // is still in the future.
                return false;
            }

            // Start is earlier than now - starttime. It has started. The limiter is active.
            return true;
        }

        public void ResetPatientLimiter()
        {
            // Set the initialised date it, so it acts as not being started. 
            _startedPatientLimiter = new DateTime(1970, 1, 1, 0, 0, 1);
        }
        /// <summary>
        /// Zero or negative hours make the checker return false straight after a start. Very large
        /// values make AddHours throw.
        /// </summary>
        public void SetPatientHours(int hours)
        {
            // Set the amount of time it should stop.
            _patientLimiterHours = hours;
        }
        public void CancelledAppointmentsLimiterGO()
        {
            if (!CancelledAppointmentsLimiterChecker())
            {
                // Start the limiter
                _startedCancelledApptsLimiter = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns true if the Cancelled Appointment limiter is active. Return false if it is not active.
        /// </summary>
        public bool CancelledAppointmentsLimiterChecker()
        {

            // Check and see if the date is in range. If not, return false.
            if (DateTime.Now > _startedCancelledApptsLimiter.AddHours(_cancelledApptsLimiterHours))
            {
                return false;
            }

            // Check and see if the timer has been started. If the initialised date is set don't count it as having started.
            if (_startedCancelledApptsLimiter == new DateTime(1970, 1, 1, 0, 0, 1))
            {
                return false;
            }

            // Start is earlier than now - starttime. It has started. The limiter is active.
            return true;
        }

        public void ResetCancelledAppointmentsLimiter()
        {
            // Set the initialised date it, so it acts as not being started. 
            _startedCancelledApptsLimiter = new DateTime(1970, 1, 1, 0, 0, 1);
        }
        public void SetCancelledAppointmentsHours(int hours)
        {
            // Set the amount of time it should stop.
            _cancelledApptsLimiterHours = hours;
        }

        /// <summary>
        /// Returns true only to the caller that turned the flag on, and false if it was already
        /// set.
        /// </summary>
        public bool SetLock()
        {
            if (!_lockApt)
            {
                _lockApt = true;
                return _lockApt;
            }
            return false;
        }

        /// <summary>
        /// Any caller can release the lock, not just the one that set it.
        /// </summary>
        public bool ReleaseLock()
        {
            if (_lockApt)
            {
                _lockApt = false;
                return true;
            }
            return false;
        }

        public bool GetLockStatus()
        {
            return _lockApt;
        }
    }
}
