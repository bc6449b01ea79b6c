/*
 * Writes timestamped text log lines for one application to a .jxlog file for each run, plus a
 * separate session file for each request. Construction runs Start, which picks a Windows or Unix
 * log folder, deletes old .jxlog files there, names this run's file from the app name and start
 * time, and makes the session folder. The startup header is then logged. Every public logging call
 * formats a line and hands it to a new thread. That thread appends the line under a lock for this
 * instance and switches to a new file name once the file passes 50 MiB.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Integrate.SharedFunctions
{
    public class Log
    {
        private string _logFileLocation;
        /// <summary>
        /// Static, so every Log instance shares one session folder and one current session file.
        /// Each Start call resets the folder for all instances.
        /// </summary>
        private static string _sessionDirectoryLocation;
        /// <summary>
        /// Set inside LogSession's thread under _sessionLock just before each write, so it always
        /// names the file of the request being written at that moment.
        /// </summary>
        private static string _sessionLogFileLocation;
        private readonly string _appName;
        private bool _debug;
        /// <summary>
        /// Serializes the appends made by this instance's writer threads. Separate Log objects do
        /// not share this lock.
        /// </summary>
        private readonly object _thisLock = new object();
        private static readonly object _sessionLock = new object();
        
        
        /// <summary>
        /// Start has to run before the header is queued, because the writer thread appends to the
        /// _logFileLocation that Start sets.
        /// </summary>
        public Log(string appName, string version)
        {
            _appName = appName;
            _debug = true;
            Start();
            string startup = "  **** Mivabex :: " + appName + " ****\n" +
                             "  **** Version :: " + version + " ****\n" +
                          "  Log starts on: " + DateTime.Now + "\n" +
                          "----------------------------------------\n";
            WriteMessageToLogFile(startup);

        }

        public Log(string appName)
        {
            _appName = appName;
            _debug = true;
            Start();
            string startup = "  **** Mivabex :: " + appName + " ****\n" + 
                          "  Log starts on: " + DateTime.Now + "\n" +
                          "----------------------------------------\n";
            WriteMessageToLogFile(startup);

        }

        /// <summary>
        /// Calling Start again later moves this instance to a new file named from the new time and
        /// repeats the cleanup.
        /// </summary>
        public void Start()
        {
            DateTime time = DateTime.Now;
            string directory = @"C:\Mivabex\Logs\";
            _sessionDirectoryLocation = @"C:\Mivabex\Logs\Sessions\";
            // Under .NET, Environment.OSVersion reads Unix on Linux and macOS, which selects
            // /var/log/ and the Sessions folder inside it.
            if (Environment.OSVersion.ToString().Contains("Unix"))
            {
                directory = "/var/log/";
                _sessionDirectoryLocation = @"/var/log/Sessions";
            }
            // For a path ending in a separator, FileInfo.Directory is the folder itself, so Create
            // makes the log folder and any missing parents.
            new FileInfo(directory).Directory.Create();
            // Files last written before this cutoff, 15 days back, are deleted. Only the top
            // folder is searched, and only files with the .jxlog extension.
            var DateThreshold = DateTime.UtcNow.AddDays(-15);

            foreach (var filepath in Directory.GetFiles(directory, "*.jxlog"))
            {
                if (File.GetLastWriteTime(filepath) < DateThreshold)
                {
                    try
                    {
                        File.Delete(filepath);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is recorded in the Windows Application event log under
                        // the .NET Runtime source. On other systems it is ignored, and in both
                        // cases the loop continues.
                        if (OperatingSystem.IsWindows())
                        {
                            using (EventLog eventLog = new EventLog("Application"))
                            {
                                eventLog.Source = ".NET Runtime";
                                eventLog.WriteEntry(string.Format("Exception occurred while deleting file: {0}\nException details: {1}", filepath, e), EventLogEntryType.Error);
                            }
                        }
                    }
                }
            }           

            // The file name is the app name and the start time, with '/' turned into '-', spaces
            // into '_' and ':' removed. A time printed as a/b c:d therefore becomes a-b_cd. The
            // exact text follows the current culture's date format.
            _logFileLocation = _appName + "-" + time.ToString();
            _logFileLocation = _logFileLocation.Replace("/", "-");
            _logFileLocation = _logFileLocation.Replace(" ", "_");
            _logFileLocation = _logFileLocation.Replace(":", "");
            _logFileLocation = directory + _logFileLocation + ".jxlog";


            // Only an IOException is ignored here. A session folder that cannot be made shows up
            // later, when session writes fail.
            DirectoryInfo info = new DirectoryInfo(_sessionDirectoryLocation);
            try
            {
                if (!info.Exists)
                {
                    info.Create();
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Only sleeps for 12 seconds. Queued writer threads get that much time, but the method
        /// neither waits for them to finish nor closes anything.
        /// </summary>
        public void Stop()
        {
            Thread.Sleep(12000);
        }

        /// <summary>
        /// Every overload builds one line in the same way: a leading newline, the level tag,
        /// DateTime.Now in the current culture's format, and the parts joined by " :: ". Error
        /// lines also end with a newline.
        /// </summary>
        public void LogMessage(string message)
        {
            string messageToLog = $"\n [INFO]  [{DateTime.Now}] :: {message}";
            WriteMessageToLogFile(messageToLog);
        }

        public void LogMessage(string location, object message)
        {
            string messageToLog = $"\n [INFO]  [{DateTime.Now}] :: {location} :: {message}";
            WriteMessageToLogFile(messageToLog);
        }

        public void LogMessageWithExtraSeparator(string location, object message)
        {
            string messageToLog = $"\n\n [INFO]  [{DateTime.Now}] :: {location} :: {message}";
            WriteMessageToLogFile(messageToLog);
        }

        public void LogMessage(string location, string requestId, object message)
        {
            string messageToLog = $"\n [INFO]  [{DateTime.Now}] :: {location} :: Request ID: {requestId} ::  {message}";
            WriteMessageToLogFile(messageToLog);
        }
        
        public void LogMessage(string location, string requestId, string integrationId, object message)
        {
            string messageToLog = $"\n [INFO]  [{DateTime.Now}] :: {location} :: Request ID: {requestId} :: Integration ID: {integrationId} ::  {message}";
            WriteMessageToLogFile(messageToLog);
        }

        public void LogError(object message)
        {
            string messageToLog = $"\n [ERROR] [{DateTime.Now}] :: {message}\n";
            WriteMessageToLogFile(messageToLog);
        }

        public void LogError(string location, object message)
        {
            string messageToLog = $"\n [ERROR] [{DateTime.Now}] :: {location} :: {message}\n";
            WriteMessageToLogFile(messageToLog);
        }
        
        public void LogError(string location, string requestId, object message)
        {
            string messageToLog = $"\n [ERROR] [{DateTime.Now}] :: {location} :: Request ID: {requestId} :: {message}\n";
            WriteMessageToLogFile(messageToLog);
        }
        
        public void LogError(string location, string requestId, string integrationId, object message)
        {
            string messageToLog = $"\n [ERROR] [{DateTime.Now}] :: {location} :: Request ID: {requestId} :: Integration ID: {integrationId} :: {message}\n";
            WriteMessageToLogFile(messageToLog);
        }

        public bool IsDebug()
        {
            return _debug;
        }

        /// <summary>
        /// The change is logged at INFO level, so it is recorded even when debug is being turned
        /// off.
        /// </summary>
        public void SetDebug(bool status)
        {
            _debug = status;
            if (!_debug)
            {
                LogMessage(nameof(Log), "DEBUG mode DISABLED!!");
            }
            else
            {
                LogMessage(nameof(Log), "DEBUG mode ENABLED!!");
            }
            
        }

        /// <summary>
        /// The flag is checked when the call is made, so a line is dropped if debug is off at that
        /// moment.
        /// </summary>
        public void DebugLogMessage(string message)
        {
            if (_debug)
            {
                string messageToLog = $"\n [DEBUG] [{DateTime.Now}] :: {message}";
                WriteMessageToLogFile(messageToLog);
            }
        }

        public void DebugLogMessage(string location, object message)
        {
            if (_debug)
            {
                string messageToLog = $"\n [DEBUG] [{DateTime.Now}] :: {location} :: {message}";
                WriteMessageToLogFile(messageToLog);
            }
        }

        public void DebugLogMessage(string location, string requestId, object message)
        {
            if (_debug)
            {
                string messageToLog = $"\n [DEBUG] [{DateTime.Now}] :: {location} :: Request ID: {requestId} ::  {message}";
                WriteMessageToLogFile(messageToLog);
            }
        }
        
        public void DebugLogMessage(string location, string requestId, string integrationId, object message)
        {
            if (_debug)
            {
                string messageToLog = $"\n [DEBUG] [{DateTime.Now}] :: {location} :: Request ID: {requestId} :: Integration ID: {integrationId} ::  {message}";
                WriteMessageToLogFile(messageToLog);
            }
        }

        /// <summary>
        /// Formats the line immediately, then writes it on a new thread into requestId.jxlog in the
        /// session folder. The file path is set and used inside the same _sessionLock, so
        /// concurrent requests do not write into each other's files.
        /// </summary>
        public void LogSession(string requestId, string message)
        {
            string messageToLog = $"\n [INFO]  [{DateTime.Now}] :: {message}";
            new Thread(() =>
            {
                lock (_sessionLock)
                {
                    _sessionLogFileLocation = Path.Combine(_sessionDirectoryLocation, requestId + ".jxlog");
                    WriteSession(messageToLog);
                }
            }).Start();
        }

        /// <summary>
        /// Runs as a thread entry point and takes the message as an object, to match
        /// ParameterizedThreadStart. Write failures go to standard error, because writing them back
        /// into the same log would meet the same failure.
        /// </summary>
        private void WriteTo(object message)
        {
            lock (_thisLock)
            {
                try
                {
                    File.AppendAllText(_logFileLocation, message.ToString());
                    // The size is checked after each append, so the file can pass the limit by one
                    // message before later writes move to the next name.
                    CheckSize();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"{nameof(WriteTo)} :: Error in LOG logic!  Error:\n" + e);
                }
            }
        }

           
        /// <summary>
        /// Switches to a new file by changing only the target name; the full file stays as it is.
        /// The first switch turns name.jxlog into name.0.jxlog. Later switches parse the number
        /// before the extension and add one, so name.0.jxlog becomes name.1.jxlog.
        /// </summary>
        private void CheckSize()
        {
            FileInfo fileInfo = new FileInfo( _logFileLocation);
            // The limit is 52428800 bytes, which is 50 × 1024 × 1024, or 50 MiB.
            if (fileInfo.Length > 52428800)
            {
                string[] locs = _logFileLocation.Split('.');
                if (locs.Count() > 2 && int.TryParse(locs[locs.Count() - 2], out int i))
                {
                    i++;
                    _logFileLocation = string.Join(".", locs, 0, locs.Count() - 2) + "." + i + ".jxlog";
                }
                else
                {
                    _logFileLocation = string.Join(".", locs, 0, locs.Count() - 1) + ".0.jxlog";
                }
            }
        }

        /// <summary>
        /// Each message gets its own thread, and the threads compete for _thisLock. Messages logged
        /// close together may therefore be appended in a different order from the order they were
        /// logged.
        /// </summary>
        private void WriteMessageToLogFile(string message)
        {
            Thread thread = new Thread(WriteTo);
            thread.Start(message);
        }

        /// <summary>
        /// Runs while _sessionLock is held and then takes this instance's _thisLock, so a session
        /// write also waits for ordinary appends by the same instance. A failure is written to the
        /// main log on a new thread.
        /// </summary>
        private void WriteSession(object message)
        {
            lock (_thisLock)
            {
                try
                {
                    File.AppendAllText(_sessionLogFileLocation, message.ToString());
                }
                catch (Exception e)
                {
                    LogError(nameof(WriteSession), "Error in LOG logic!  Error:\n" + e);
                }
            }
        }

        private bool WriteLogItemToLogFile(LogItem logItem)
        {
            return false;
        }
    }

}
