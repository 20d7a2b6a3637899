/*
 * Resolves the application's data folder, install folder, database file path and version once, at
 * construction.
 */
using System;
using System.IO;
using System.Reflection;
using CalvaLix.Common.Localization;

namespace CalvaLix.Common.Services.AppInfo
{
    public class AppInfoService : IAppInfoService
    {
        private readonly string _dataDir;
        private readonly string _installDir;
        private readonly string _databasePath;
        private readonly string _version;

        /// <summary>
        /// Creates the data folder right away, so the database path under it points into an
        /// existing directory. An existing folder is left as it is.
        /// </summary>
        public AppInfoService(string dataDir = null)
        {
            // Blank or whitespace paths use LocalApplicationData\CalvaLix.
            _dataDir = string.IsNullOrWhiteSpace(dataDir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalvaLix")
                : dataDir;
            Directory.CreateDirectory(DataDir);

            // The install folder is the folder of the assembly holding this class.
            _installDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _databasePath = Path.Combine(DataDir, "CalvaLix.db");
            // An assembly with no version reports "0.0.0".
            _version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "0.0.0";
        }

        public string DataDir => _dataDir;
        public string InstallationDir => _installDir;
        public string UserDatabasePath => _databasePath;
        public string Version => _version;
    }
}
