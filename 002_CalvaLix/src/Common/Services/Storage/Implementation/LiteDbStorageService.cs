/*
 * Keeps one LiteDB database open per name under the app's data directory, and caches each handle
 * so repeated GetDatabase calls for the same name share one instance. The constructor registers
 * the Id member of each stored model type in the global BsonMapper, so it has to run before those
 * types are stored. GetDatabase and DropDatabase take the same lock, so an open and a drop never
 * interleave on the shared dictionary.
 */
using System.Collections.Generic;
using System.IO;
using LiteDB;
using CalvaLix.Common.Models;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Models.Sites;

namespace CalvaLix.Common.Services.Storage.Implementation
{
    public class LiteDbStorageService : IStorageService
    {
        private readonly string dataPath;
        /// <summary>
        /// Holds the open wrappers by database name: a name is added on its first GetDatabase call
        /// and removed only by DropDatabase.
        /// </summary>
        private readonly Dictionary<string, IDatabase> databases = new Dictionary<string, IDatabase>();
        private readonly object databasesLock = new object();
        public LiteDbStorageService(IAppInfoService appInfoService)
        {
            dataPath = appInfoService.DataDir;

            // Entity Mapping
            BsonMapper.Global.Entity<SettingsBase>().Id(e => e.Id);
            BsonMapper.Global.Entity<Site>().Id(e => e.Id);
            BsonMapper.Global.Entity<SiteCheckEvent>().Id(e => e.Id);
        }

        public IDatabase GetDatabase(string dbName = "user")
        {
            lock (databasesLock)
            {
                if (databases.TryGetValue(dbName, out var existing)) return existing;

                // For example, the default name "user" becomes <DataDir>/user.db, and that path is
                // passed on directly as the LiteDB connection string.
                var connStr = Path.Combine(dataPath, dbName + ".db");

                // Ensure directory exists
                var dir = Path.GetDirectoryName(connStr);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // UtcDate = true makes LiteDB hand back stored dates as UTC rather than converting
                // them to local time.
                var db = new LiteDb(new LiteDatabase(connStr) { UtcDate = true });
                databases[dbName] = db;
                return db;
            }
        }

        public void DropDatabase(string dbName = "user")
        {
            lock (databasesLock)
            {
                var dbFileName = Path.Combine(dataPath, dbName + ".db");
                if (databases.ContainsKey(dbName))
                {
                    // The cached handle is disposed and forgotten before the file goes, so a later
                    // GetDatabase opens a fresh file instead of returning the disposed instance.
                    databases[dbName].Dispose();
                    databases.Remove(dbName);
                }
                if (File.Exists(dbFileName))
                {
                    File.Delete(dbFileName);
                }
            }
        }
    }
}
