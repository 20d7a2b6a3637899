/*
 * Sends a Telegram bot message for site status updates that are notifiable while the channel is
 * enabled, and for explicit tests. The constructor subscribes a handler that starts SendAsync
 * without awaiting it. SendAsync and SendTest both call SendMessageAsync, which builds HTML-tagged
 * text with BuildMessage and BuildMeta and issues a GET to the bot API. The GET goes through a
 * single HttpClient shared by all instances. Event sends drop every failure, while test sends
 * throw them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Settings;
using CalvaLix.Models.Sites;
using CalvaLix.Requests.Notifications.Sites;

namespace CalvaLix.Services.Notifications.Implementation
{
    public class TelegramNotificationService : INotificationChannel
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly ISettingService settingService;

        public TelegramNotificationService(ITriggerService triggerService, ISettingService settingService)
        {
            this.settingService = settingService;
            // The returned task is discarded, so the trigger service does not wait for the network
            // call, and SendMessageAsync catches its own failures on this path.
            triggerService.Subscribe<SiteStatusUpdated>(this, notification => _ = SendAsync(notification));
        }

        private async Task SendAsync(SiteStatusUpdated notification)
        {
            if (!notification.IsNotifiable) return;
            var settings = settingService.GetSettings<SettingsTelegramNotifications>();
            if (!settings.Enabled) return;
            await SendMessageAsync(notification, settings, throwOnFailure: false).ConfigureAwait(false);
        }

        public async Task SendTest(SiteStatusUpdated? sample = null)
        {
            var notification = sample ?? SiteStatusUpdated.BuildSample();
            var settings = settingService.GetSettings<SettingsTelegramNotifications>();
            // Repeats the check in SendMessageAsync so that missing settings raise an error during
            // a test instead of returning silently. The Enabled flag is not consulted here.
            if (string.IsNullOrWhiteSpace(settings.BotToken) || string.IsNullOrWhiteSpace(settings.UserId))
                throw new InvalidOperationException(AppStrings.CommonTelegramMissingSettings);

            await SendMessageAsync(notification, settings, throwOnFailure: true).ConfigureAwait(false);
        }

        /// <summary>
        /// The name, URL and error are HTML-encoded before going between tags, so characters such
        /// as &lt; or &amp; in them are shown as text instead of being read as markup.
        /// </summary>
        internal static string BuildMessage(SiteStatusUpdated notification)
        {
            var up = notification.NewStatus == SiteStatus.Online;
            var icon = up ? "\U0001F7E2" : "\U0001F534";
            var name = Loc.Get(up ? AppStrings.CommonNotifyServiceUp : AppStrings.CommonNotifyServiceDown, notification.SiteName ?? notification.Url ?? AppStrings.ModelsDefaultSiteName);

            var sb = new StringBuilder();
            sb.Append(icon).Append(' ').Append("<b>")
              .Append(WebUtility.HtmlEncode(name))
              .Append("</b>");

            if (!string.IsNullOrEmpty(notification.Url))
            {
                sb.Append('\n');
                sb.Append("<a href=\"")
                  .Append(WebUtility.HtmlEncode(notification.Url))
                  .Append("\">")
                  .Append(WebUtility.HtmlEncode(notification.Url))
                  .Append("</a>");
            }

            var meta = BuildMeta(notification);
            if (!string.IsNullOrEmpty(meta)) sb.Append('\n').Append(meta);

            // The error line is added only when there is no status code, so a response that
            // returned an error code shows just its code in the metadata line.
            if (!string.IsNullOrEmpty(notification.Error) && notification.StatusCode is null)
                sb.Append('\n').Append(AppStrings.CommonTelegramErrorLabel).Append(WebUtility.HtmlEncode(notification.Error)).Append("</i>");

            return sb.ToString();
        }

        /// <summary>
        /// Unlike PopupNotificationService.BuildMeta, the method is included and an error does not
        /// replace the rest. For example, GET, 200 and 85 give GET, a bullet, the code prefix with
        /// 200, a bullet, then 85 with the ms suffix.
        /// </summary>
        private static string BuildMeta(SiteStatusUpdated notification)
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(notification.Method))
                parts.Add(WebUtility.HtmlEncode(notification.Method!));
            if (notification.StatusCode.HasValue)
                parts.Add(AppStrings.CommonNotifyCodePrefix + notification.StatusCode!.Value.ToString());
            if (notification.ResponseTimeMs.HasValue)
                parts.Add(notification.ResponseTimeMs!.Value + AppStrings.CommonNotifyMsSuffix);
            return string.Join(" • ", parts);
        }

        private async Task SendMessageAsync(SiteStatusUpdated notification, SettingsTelegramNotifications settings, bool throwOnFailure)
        {
            if (string.IsNullOrWhiteSpace(settings.BotToken) || string.IsNullOrWhiteSpace(settings.UserId))
                return;

            try
            {
                // The chat id and message text are URL-encoded for the query string, while the
                // token is inserted as given.
                var url = AppStrings.TelegramApiBase + settings.BotToken +
                          AppStrings.TelegramSendMessagePath + WebUtility.UrlEncode(settings.UserId) +
                          AppStrings.TelegramTextParam + WebUtility.UrlEncode(BuildMessage(notification));
                using var response = await Http.GetAsync(url).ConfigureAwait(false);
                // A non-success status is an error only in test mode. The exception thrown here is
                // caught below and rethrown because the same flag is set.
                if (throwOnFailure && !response.IsSuccessStatusCode)
                    throw new InvalidOperationException(AppStrings.CommonTelegramApiError + ((int)response.StatusCode).ToString());
            }
            catch (Exception)
            {
                if (throwOnFailure) throw;
            }
        }
    }
}
