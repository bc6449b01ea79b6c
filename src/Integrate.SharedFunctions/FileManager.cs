/*
 * Wraps file-system work behind IFileManager: version lookup, listing and reading files, existence
 * checks, deletion, and fetching and unpacking update archives. Most methods catch exceptions, log
 * them through the shared Log and return an empty or false result, so callers see a failure only
 * as that value. DownloadFilesAsync and UnzipFiles let errors reach the caller instead. The
 * download either copies a local file or fetches it through HttpDownloader, saving it as a .zip
 * named from the source. UnzipFiles retries extraction when it hits IO errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Integrate.SharedFunctions
{
    public class FileManager : IFileManager
    {
        private readonly Log _log;

        public FileManager(Log log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns FileVersion from the file's version resource, which is null when the file has no
        /// version information. Only a missing file is caught and turned into an empty string; any
        /// other exception passes to the caller.
        /// </summary>
        public string GetExecutableFileVersion(string path)
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            catch (FileNotFoundException)
            {
                _log.LogError($"{nameof(FileManager)} : {nameof(GetExecutableFileVersion)}", "File " + path + " could not be found.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Lists only the files directly in the folder, not those in subfolders. When the folder is
        /// missing, it logs, creates the folder and returns an empty array. A later call on the
        /// same path then lists the new, empty folder without logging.
        /// </summary>
        public string[] GetDirectoryFilesOrCreateDirectory(string directory)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    return Directory.GetFiles(directory);
                }
            
                _log.LogError($"{nameof(FileManager)} : {nameof(GetDirectoryFilesOrCreateDirectory)}", "Integration settings folder was not found");

                Directory.CreateDirectory(directory);
            }
            catch (Exception e)
            {
                _log.LogError(nameof(FileManager) + " : GetDirectoryFilesOrCreateDirectory",
                    $"Could not retrieve files from local machine. Exception: {e}");
            }

            return new string[]{ };
        }

        /// <summary>
        /// Behaves like GetDirectoryFilesOrCreateDirectory but leaves a missing folder missing, so
        /// every call on that path logs and returns an empty array.
        /// </summary>
        public string[] GetDirectoryFiles(string directory)
        {
            try
            {
            
                if (Directory.Exists(directory))
                {
                    return Directory.GetFiles(directory);
                }
            
                _log.LogError($"{nameof(FileManager)} : {nameof(GetDirectoryFiles)}", "Integration settings folder was not found");
            }
            catch (Exception e)
            {
                _log.LogError(nameof(FileManager) + " : GetDirectoryFiles",
                    $"Could not retrieve files from local machine. Exception: {e}");
            }

            return new string[]{ };
        
        }

        /// <summary>
        /// Lists immediate subfolders only, each as a path starting with root. A missing root or
        /// any exception yields an empty array.
        /// </summary>
        public string[] GetDirectories(string root)
        {
            try
            {
                if (Directory.Exists(root))
                {
                    return Directory.GetDirectories(root);
                }
            
                _log.LogError($"{nameof(FileManager)} : {nameof(GetDirectories)}", "Directory not found. Directory: " + root);
            }
            catch (Exception e)
            {
                _log.LogError(nameof(FileManager) + " : GetDirectories",
                    $"Could not retrieve files from local machine. Exception: {e}");
            }

            return new string[]{ };
        }
        
        /// <summary>
        /// A missing or unreadable file returns the same empty string as an empty file, so the
        /// result alone cannot tell the two apart.
        /// </summary>
        public string GetFileContentAsString(string path)
        {
            string content = string.Empty;
            try
            {
                content = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                _log.LogError(nameof(FileManager) + " : GetFileContentAsString",
                    $"Could not retrieve file content for file at {path}. Exception: {e}");
            }

            return content;
        }
        
        public bool DoesFileExist(string path)
        {
            return File.Exists(path);
        }
        
        public bool DoesDirectoryExist(string path)
        {
            return Directory.Exists(path);
        }
        
        /// <summary>
        /// The name comes from the last url segment, cut at its first dot. For example, a url whose
        /// last segment is App.v2.zip gives the name App, and the file is saved as App.zip inside
        /// baseUpdatePath. A local source is copied with overwrite and a cloud source is
        /// downloaded. Nothing here is caught, so a failed copy or download reaches the caller.
        /// </summary>
        public async Task<string> DownloadFilesAsync(string url, bool cloud, string baseUpdatePath)
        {
            string downloadedFileName = "NOFILENAME";
            Directory.CreateDirectory(baseUpdatePath);
            // The separator depends only on the cloud flag. A local path written with '/' is
            // therefore not split, and the whole path up to its first dot becomes the name.
            char lastDirSep = cloud ? '/' : '\\';
            string[] parts = url.Split(lastDirSep);
            string[] fileNameAndFileType = parts[parts.Length - 1].Split('.');
            downloadedFileName = fileNameAndFileType[0];
            if (!cloud)
            {
                File.Copy(url,Path.Combine(baseUpdatePath, downloadedFileName + ".zip"),true);
            }
            else
            {
                HttpDownloader httpDownloader = new HttpDownloader(url, Path.Combine(baseUpdatePath,downloadedFileName + ".zip"),_log);
                await httpDownloader.StartDownloadAsync();
            }
            return downloadedFileName;
        }
        
        /// <summary>
        /// Extracts with overwrite, making at most 10 attempts. Each IOException is logged and
        /// followed by a 5 second sleep, so a run that fails every time blocks the thread for about
        /// 50 seconds. Any other exception type goes straight to the outer catch.
        /// </summary>
        public void UnzipFiles(string zipFilePath, string extractionPath)
        {
            try
            {
                Directory.CreateDirectory(extractionPath);
                int n = 0;
                bool success = false;
                while (n < 10 && !success)
                {
                    try
                    {
                        ZipFile.ExtractToDirectory(zipFilePath, extractionPath, true);
                        _log.LogMessage("UnzipFiles", string.Format("Unzip is done! Retry: [{0}]", n));
                        success = true;
                    }
                    catch (IOException)
                    {
                        _log.LogMessage("UnzipFiles", string.Format("Unzip is having issues, waiting 5 seconds. Retry: [{0}]", n));
                        Thread.Sleep(5000);
                        n++;
                    }
                }

                if (!success)
                {
                    // Raised once all 10 attempts have failed; the outer catch below wraps it
                    // again.
                    throw new Exception(String.Format("Failed to unzip downloaded update after {0} retries.", 10));
                }
            }
            catch (Exception e)
            {
                // Every failure, including the retry exhaustion above, is rethrown as a new
                // Exception that carries only the inner message. The inner exception's type and
                // stack trace are not kept.
                throw new Exception("An error occurred during the unzip process. " + e.Message);
            }
        }

        /// <summary>
        /// Returns true whenever File.Delete does not throw. File.Delete does not throw for a file
        /// that does not exist, so true does not prove that a file was removed.
        /// </summary>
        public bool DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                _log.LogError($"{nameof(FileManager)} : {nameof(DeleteFile)}", $"Could not delete file at {path}. Exception: {e}");
            }

            return false;
        }

        /// <summary>
        /// With recursive true, the default, the folder and everything in it are removed. With
        /// false, a folder that is not empty throws, which is logged and reported as false.
        /// </summary>
        public bool DeleteDirectory(string path, bool recursive = true)
        {
            try
            {
                Directory.Delete(path, recursive);
                return true;
            }
            catch (Exception e)
            {
                _log.LogError(nameof(FileManager) + " : DeleteDirectory", $"Could not delete directory {path}. Exception: {e}");
            }

            return false;
        }
        
        /// <summary>
        /// Splits only on backslashes and returns the last segment. A path using forward slashes
        /// comes back whole, and a path ending in a backslash gives an empty string.
        /// </summary>
        public string GetAppnameFromPath(string path)
        {
            string[] pathComponents = path.Split('\\');
            return pathComponents[pathComponents.Length - 1];
        }
    }
}
