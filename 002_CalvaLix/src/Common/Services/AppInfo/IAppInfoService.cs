/*
 * Contract for the app's directories, the user database path and the version.
 */
namespace CalvaLix.Common.Services.AppInfo
{
    public interface IAppInfoService
    {
        string DataDir { get; }

        string InstallationDir { get; }

        string UserDatabasePath { get; }

        string Version { get; }
    }
}
