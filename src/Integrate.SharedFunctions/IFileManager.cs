/*
 * Declares file and directory operations: existence checks, listing (one variant also creates a
 * missing directory), reading a file as text, deleting, unzipping an archive into a path, reading
 * an executable's version, and an async download that returns a string.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using Integrate.SharedFunctions.Exceptions;
using Newtonsoft.Json.Linq;


namespace Integrate.SharedFunctions
{
    public interface IFileManager
    {
        bool DoesFileExist(string path);
        string[] GetDirectoryFilesOrCreateDirectory(string directory);
        string GetExecutableFileVersion(string path);
        string GetFileContentAsString(string path);
        bool DeleteFile(string path);
        bool DeleteDirectory(string path, bool recursive = true);
        void UnzipFiles(string zipFilePath, string extractionPath);
        Task<string> DownloadFilesAsync(string url, bool cloud, string baseUpdatePath);
        string[] GetDirectoryFiles(string directory);
        string[] GetDirectories(string root);
        bool DoesDirectoryExist(string path);
        string GetAppnameFromPath(string path);
    }
}
