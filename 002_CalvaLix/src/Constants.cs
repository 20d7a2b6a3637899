/*
 * Two Constants classes share a name in separate namespaces: one holds the storage names for
 * sites, the other the settings' defaults.
 */
using CalvaLix.Common.Services.Storage;

namespace CalvaLix
{
    public static class Constants
    {
        /// <summary>
        /// Bound to DatabaseType.LiteDb, so the two names cannot drift apart.
        /// </summary>
        public const string DatabaseName = DatabaseType.LiteDb;

        public const string SitesCollectionName = "sites";
    }
}

namespace CalvaLix.Languages
{
    /// <summary>
    /// Defaults of the settings.
    /// </summary>
    public static class Constants
    {
        public const string SkinRoyale = "Royale";

        public const string LanguagesNameEnglish = "en";

        public const string EmailNotificationProviderManual = "Manual";
    }
}
