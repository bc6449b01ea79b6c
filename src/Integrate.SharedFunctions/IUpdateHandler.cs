/*
 * Declares installing a service or tool by app name, and restoring a backup.
 */
namespace Integrate.SharedFunctions
{
    public interface IUpdateHandler
    {
        void InstallService(string appName);
        void InstallTool(string appName);
        void RestoreBackup(string basePath, string appName, string location);
    }
}
