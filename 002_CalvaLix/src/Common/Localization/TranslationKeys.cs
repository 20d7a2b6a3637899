/*
 * Keys of the update notifications; unlike LocKeys, their values carry a flat Notification_ prefix
 * rather than their class path.
 */
namespace CalvaLix.Common.Localization
{
    public static class TranslationKeys
    {
        public static class Notifications
        {
            public const string UpdateAvailableTitle = "Notification_UpdateAvailableTitle";
            public const string UpdateAvailableManualMessage = "Notification_UpdateAvailableManual";
            /// <summary>
            /// Sits beside the manual message key as its automatic counterpart.
            /// </summary>
            public const string UpdateAvailableAutoApplyingMessage = "Notification_UpdateAvailableAutoApplying";
            public const string AppUpdatedTitle = "Notification_AppUpdatedTitle";
            public const string AppUpdatedMessage = "Notification_AppUpdatedMessage";
        }
    }
}
