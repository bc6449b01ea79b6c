/*
 * Replaces an app's binaries with staged update files while keeping a single backup to fall back
 * on. InstallService and InstallTool run the same sequence. First they stop the app, through the
 * injected service controller or by killing its processes. They then delete the old backup folder
 * and call CreateBackup, which copies the binaries folder's files aside and then empties it.
 * UpdateBinaries copies the staged files in, and if that fails RestoreBackup refills the folder
 * from the backup. Most failures are logged and followed by a restore or restart rather than
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;


namespace Integrate.SharedFunctions
{
    public class UpdateHandler : IUpdateHandler
    {
        private readonly Log _log;
        private readonly IMivabexServiceController _mivabexServiceController;

        /// <summary>
        /// The constructor for dependency injection of shared classes and logging.
        /// </summary>
        /// <param name="mivabexServiceController">Service controller to use for the update. <see cref="IMivabexServiceController"/></param>
        public UpdateHandler(IMivabexServiceController mivabexServiceController, Log log)
        {
            _log = log;
            _mivabexServiceController = mivabexServiceController;
        }

        /// <summary>
        /// Variant for an app run as a service. The nested try separates an update failure, which
        /// gets a restore and then a restart, from an earlier failure in stopping or backing up,
        /// which only gets a restart.
        /// </summary>
        public void InstallService(string appName)
        {
            _log.DebugLogMessage(nameof(InstallService) + " : " + nameof(InstallService), @"Starting asynchronous install...");

            var baseUpdatePath = @"C:\Mivabex\Updates\";
            var backupPath = @"C:\Mivabex\Backups\" + appName;
            var baseBinariesPath = @"C:\Mivabex\Integrate\bin\" + appName + @"\";

            try
            {
                // Wait blocks until the stop task completes, so the service is stopped before its
                // files are deleted and copied. A faulted task surfaces as an AggregateException,
                // which the outer catch handles.
                _mivabexServiceController.StopService(appName).Wait();

                // Delete the previous backup, so a new one can be created.
                if (Directory.Exists(backupPath))
                {
                    // The recursive delete clears the previous backup so the new one holds only
                    // the current binaries, not files left over from an older version.
                    Directory.Delete(backupPath, true);
                }

                // Create a backup of the current application   
                CreateBackup(@"C:\Mivabex\Backups\", appName, baseBinariesPath);

                try
                {
                    // Update the binaries
                    UpdateBinaries(@"C:\Mivabex\", baseUpdatePath, appName, baseBinariesPath);
                    _mivabexServiceController.StartService(appName).Wait();
                    _log.LogMessage(nameof(InstallService) + " : " + nameof(InstallService), @"Updated and restarted " + appName + @".");

                }
                catch (Exception ex)
                {
                    _log.LogError(nameof(InstallService) + " : " + nameof(InstallService), string.Format(@"Critical error: The update for {0} failed!" + "\n" + @" {1}", appName, ex));

                    // If RestoreBackup throws, the exception leaves this catch and reaches the
                    // outer one, which still restarts the service.
                    RestoreBackup(@"C:\Mivabex\", appName, baseBinariesPath);
                    _mivabexServiceController.StartService(appName).Wait();
                    _log.LogMessage(nameof(InstallService) + " : " + nameof(InstallService), @"Restarted " + appName + @" after failing to install updated files.");
                    
                }
            }
            catch (Exception ex)
            {
                _log.LogError(nameof(InstallService) + " : " + nameof(InstallService), @"An unexpected error occurred: " + ex);
                // Restarts the service even though the install did not complete, so it is not left
                // stopped. The return skips the success message.
                _mivabexServiceController.StartService(appName).Wait();
                return;
            }
            _log.LogMessage(nameof(InstallService) + " : " + nameof(InstallService), "Finished successfully");
        }

        /// <summary>
        /// Variant for plain executables. It starts no service afterwards; running processes are
        /// killed instead.
        /// </summary>
        public void InstallTool(string appName)
        {
            _log.DebugLogMessage(nameof(InstallTool) + " : " + nameof(InstallTool), @"Starting synchronous install...");

            var baseUpdatePath = @"C:\Mivabex\Updates\";
            var backupPath = @"C:\Mivabex\Backups\" + appName;
            var baseBinariesPath = @"C:\Mivabex\Integrate\Tools\" + appName + @"\";

            try
            {
                // Kill all processes of selected app so we can install
                foreach (Process p in Process.GetProcessesByName(appName))
                {
                    // GetProcessesByName matches names without the extension, so appName must
                    // equal the executable's name. Kill followed by WaitForExit lets each process
                    // end before the backup moves its files.
                    p.Kill();
                    p.WaitForExit();
                    p.Dispose();
                }

                // Delete the previous backup, so a new one can be created.
                if (Directory.Exists(backupPath))
                {
                    Directory.Delete(backupPath, true);
                }

                // Create a backup of the current application   
                CreateBackup(@"C:\Mivabex\Backups\", appName, baseBinariesPath);

                try
                {
                    // Update the binaries
                    UpdateBinaries(@"C:\Mivabex\", baseUpdatePath, appName, baseBinariesPath);
                    _log.LogMessage(nameof(InstallTool) + " : " + nameof(InstallTool), @"Updated " + appName + @".");
                }
                catch (Exception ex)
                {
                    _log.LogError(nameof(InstallTool) + " : " + nameof(InstallTool), string.Format(@"Critical error: The update for {0} failed!" + "\n" + @" {1}", appName, ex));
                    // Unlike InstallService, nothing is restarted after the restore.
                    RestoreBackup(@"C:\Mivabex\", appName, baseBinariesPath);
                    _log.LogMessage(nameof(InstallTool) + " : " + nameof(InstallTool), @"Restored " + appName + @" after failing to install updated files.");

                }

            }
            catch (Exception ex)
            {
                _log.LogError(nameof(InstallTool) + " : " + nameof(InstallTool), @"An unexpected error occurred: " + ex);
                return;
            }
            _log.LogMessage(nameof(InstallTool) + " : " + nameof(InstallTool), "Finished successfully");
        }

        /// <summary>
        /// Deletes only the top-level files in location and leaves subfolders alone. It then copies
        /// every top-level file from basePath + "Backups\" + appName back into location,
        /// overwriting existing files. Directory.GetFiles throws if either folder is missing.
        /// </summary>
        public void RestoreBackup(string basePath, string appName, string location)
        {
            // Uses backup files to restore system in case of a failed update
            // Delete Binary Files
            foreach (string fileName in Directory.GetFiles(location, "*.*"))
            {

                File.Delete(fileName);
            }
            _log.LogMessage(nameof(InstallService), @"Removed unsuccessful update files from: " + location);

            // Retrieve the backup files
            var backupLocation = basePath + @"Backups\" + appName;

            foreach (string fileName in Directory.GetFiles(backupLocation, "*.*"))
            {
                // The last segment after splitting on backslashes is the bare file name. For
                // example, ...\Backups\App\a.dll gives a.dll, which is then appended to location.
                var splitName = fileName.Split('\\');
                var copyLocation = location + "\\" + splitName[splitName.Length - 1];
                File.Copy(fileName, copyLocation, true);
            }
            _log.LogMessage(nameof(InstallService), @"Backup files copied from: " + backupLocation + @" to: " + location);


        }

        /// <summary>
        /// baseUpdatePath is concatenated directly with downloadedFileName, so it must end with a
        /// separator. location is created first because it does not exist on a clean install.
        /// Copied files overwrite existing ones, and basePath is only used in the log text.
        /// </summary>
        private void UpdateBinaries(string basePath, string baseUpdatePath, string downloadedFileName, string location)
        {
            string[] fileEntries = Directory.GetFiles(baseUpdatePath + downloadedFileName, "*.*");
            Directory.CreateDirectory(location);
            foreach (string fileName in fileEntries)
            {
                var splitName = fileName.Split('\\'); //Windows is \\
                File.Copy(fileName, location + "\\" + splitName[splitName.Length - 1], true);
            }
            _log.LogMessage(nameof(InstallService), @"Successfully copied new files to " + basePath + location + ".");
        }

        /// <summary>
        /// Moves the top-level files of sourcePath into backupPath\appName. Every file is copied
        /// before any is deleted, so a copy failure leaves the source intact. A missing source
        /// folder is logged and treated as a clean install.
        /// </summary>
        private void CreateBackup(string backupPath, string appName,string sourcePath)
        {
            try
            {
                string backupPathWithAppFolder = Path.Combine(backupPath, appName);

                //If backup directory doesn't exist create it.
                if (!Directory.Exists(backupPathWithAppFolder))
                {
                    Directory.CreateDirectory(backupPathWithAppFolder);
                }

                // Copy all the files
                if (Directory.Exists(sourcePath))
                {
                    foreach (string fileName in Directory.GetFiles(sourcePath, "*.*"))
                    {
                        string copyLocation = Path.GetFileName(fileName);
                        string copyTargetLocation = Path.Combine(backupPathWithAppFolder, copyLocation);

                        File.Copy(fileName, copyTargetLocation, true);
                    }
                    // Delete the files from their current dir
                    foreach (string fileName in Directory.GetFiles(sourcePath, "*.*"))
                    {
                        File.Delete(fileName);
                    }
                }
                else
                {
                    _log.LogError("CreateBackup", "Location not found! It probably means that it is a clean install.");
                }
                
               

            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception carrying only the inner message, which the
                // caller's outer catch logs.
                throw new Exception(@"Deleting and backing up files failed! " + ex.Message);
            }
        }
    }
}
