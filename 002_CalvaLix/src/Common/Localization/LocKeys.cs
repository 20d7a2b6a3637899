/*
 * Nested static classes group the translation keys by area, and each value spells out its class
 * path plus the constant name, such as Shell.About_Title.
 */
namespace CalvaLix.Common.Localization
{
    /// <summary>
    /// Translation keys by area; their English texts are in Plugins/CalvaLix/Translations.en.resx.
    /// </summary>
    public static class LocKeys
    {
        public static class Shell
        {
            /// <summary>
            /// Being const strings, these keys can also appear in attribute arguments and switch
            /// labels.
            /// </summary>
            public const string About_Title = "Shell.About_Title";
            public const string About_Tagline = "Shell.About_Tagline";
            public const string About_Copyright = "Shell.About_Copyright";
            public const string About_WebsiteUrl = "Shell.About_WebsiteUrl";
        }

        public static class Dashboard
        {
            /// <summary>
            /// One title key for each status: online, offline and unknown.
            /// </summary>
            public const string Status_OnlineTitle = "Dashboard.Status_OnlineTitle";
            public const string Status_OfflineTitle = "Dashboard.Status_OfflineTitle";
            public const string Status_UnknownTitle = "Dashboard.Status_UnknownTitle";
        }

        public static class Settings
        {
            /// <summary>
            /// Nesting lengthens the prefix, so this page's keys begin with Settings.Page_Webhook.
            /// </summary>
            public static class Page_Webhook
            {
                public const string Title = "Settings.Page_Webhook.Title";
                public const string Test_Sent = "Settings.Page_Webhook.Test_Sent";
                public const string Test_Failed = "Settings.Page_Webhook.Test_Failed";
            }
        }
    }
}
