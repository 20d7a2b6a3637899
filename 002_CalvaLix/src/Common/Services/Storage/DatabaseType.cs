namespace CalvaLix.Common.Services.Storage
{
    /// <summary>
    /// Names of the databases, each a file &lt;DataDir&gt;/&lt;name&gt;.db.
    /// </summary>
    public static class DatabaseType
    {
        /// <summary>The user's database, AppInfoService.UserDatabasePath.</summary>
        public const string LiteDb = "CalvaLix";
    }

    public static class DatabaseKeys
    {
        /// <summary>The database HeartbeatService keeps the app's heartbeats in.</summary>
        public const string AppHealth = "history";
    }

    public static class CollectionKeys
    {
        /// <summary>The collection HeartbeatService keeps the app's heartbeats in.</summary>
        public const string Heartbeats = "heartbeat";
    }
}
