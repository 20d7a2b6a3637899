using System;

namespace CalvaLix
{
    /// <summary>
    /// Fixed strings of the notification channels: Telegram API parts, translation keys of the
    /// notification texts, default names and the sound's path.
    /// </summary>
    public static class AppStrings
    {
        /// <summary>The Bot API's base; CALVALIX_TELEGRAM_API points it elsewhere, such as a local replacement.</summary>
        public static string TelegramApiBase => Environment.GetEnvironmentVariable("CALVALIX_TELEGRAM_API") ?? "https://api.telegram.org/bot";
        public const string TelegramSendMessagePath = "/sendMessage?parse_mode=HTML&chat_id=";
        public const string TelegramTextParam = "&text=";

        public const string CommonNotifyServiceUp = "Notification_ServiceUp";
        public const string CommonNotifyServiceDown = "Notification_ServiceDown";
        public const string CommonNotifyCodePrefix = "HTTP ";
        public const string CommonNotifyMsSuffix = " ms";
        public const string CommonTelegramErrorLabel = "<i>Error: ";
        public const string CommonTelegramMissingSettings = "Telegram bot token and chat id are required.";
        public const string CommonTelegramApiError = "Telegram API error: HTTP ";
        public const string CommonLocalAppNoPath = "No program is set.";
        public const string CommonLocalAppMissing = "The program was not found: ";

        public const string ModelsDefaultSiteName = "Site";
        public const string ModelsHttpDefaultMethod = "GET";
        public const string ModelsUtcIso = "yyyy-MM-ddTHH:mm:ssZ";

        public const string ExeAssets = "Assets";
        public const string ExeSounds = "Sounds";
        public const string CommonSoundFile = "notification.wav";
    }
}
