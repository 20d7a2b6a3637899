/*
 * Sends an HTTP webhook when a monitored site's status changes, and lets the settings page send a
 * test request to check the configured address. The constructor subscribes to status-change
 * events. Notify filters the events and reads the webhook settings, then passes them to Send. Send
 * uses GET with the event fields in the query string, or any other method with a hand-built JSON
 * body. One static HttpClient is shared by every instance. Real alerts swallow all failures, while
 * test sends rethrow them and turn a non-success status into an exception.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CalvaLix.Common.Services;
using CalvaLix.Models.Settings;
using CalvaLix.Requests.Notifications.Sites;
using CalvaLix.Common.Services.Settings;

namespace CalvaLix.Services.Notifications.Implementation
{
    public class WebhookNotificationService : INotificationChannel
    {
        private readonly ISettingService _settingService;

        public WebhookNotificationService(ITriggerService triggerService, ISettingService settingService)
        {
            _settingService = settingService;

            // Settings are read again for each event inside Notify, so a changed URL, method or
            // enabled flag applies to the next event without subscribing again.
            triggerService.Subscribe<SiteStatusUpdated>(this, message => Notify(message));
        }

        // 共享 HttpClient
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Three checks run in order and each returns silently when it fails: the event must be
        /// notifiable, the channel enabled, and the URL non-blank.
        /// </summary>
        private async Task Notify(SiteStatusUpdated message)
        {
            // 只处理可通知的状态变化，避免刷屏
            if (!message.IsNotifiable)
                return;

            var settings = _settingService.GetSettings<SettingsWebhookNotifications>();

            // Only real alerts check Enabled, so SendTest can still reach a URL while the channel
            // is switched off.
            if (!settings.Enabled || string.IsNullOrWhiteSpace(settings.Url))
                return;

            await Send(message, settings, isTest: false);
        }

        /// <summary>
        /// 发一条测试 Webhook 给设置里的 URL，用于验证地址能不能连通。
        /// 失败不吞掉、原样抛出交给调用方提示用户。
        /// </summary>
        /// <param name="sample">测试用的样本；为 null 时使用 BuildSample 生成的样本。</param>
        public async Task SendTest(SiteStatusUpdated sample = null)
        {
            var message = sample ?? SiteStatusUpdated.BuildSample();
            var settings = _settingService.GetSettings<SettingsWebhookNotifications>();

            // A blank URL throws before any request is made, and no status code is added to the
            // message.
            if (string.IsNullOrWhiteSpace(settings.Url))
                throw new InvalidOperationException(Common.Localize.Instance.CommonModels.SendFailed);

            await Send(message, settings, isTest: true);
        }

        /// <summary>
        /// 按设置发出一条告警 Webhook。isTest=true 时把错误原样抛出（测试需看到失败原因，
        /// 如 URL 非法、不支持的方法）；isTest=false 时吞掉异常保持"失败不影响其他渠道"。
        /// </summary>
        private static async Task Send(SiteStatusUpdated message, SettingsWebhookNotifications settings, bool isTest)
        {
            try
            {
                // A null Method falls back to POST, and upper-casing lets "get" select the GET
                // branch. Any other value, such as "PUT" or "DELETE", goes to the body branch. A
                // method string that is not a valid HTTP token makes the HttpMethod constructor
                // throw, and the catch below handles that like any other failure.
                var method = (settings.Method ?? "POST").ToUpperInvariant();

                if (method == "GET")
                {
                    using (var response = await _httpClient.GetAsync(BuildQueryUrl(settings.Url, message)))
                    {
                        // The message text is the localized failure string followed directly by
                        // the numeric code, so a 404 ends in "404". Real alerts ignore the
                        // response status.
                        if (isTest && !response.IsSuccessStatusCode)
                            throw new InvalidOperationException(Common.Localize.Instance.CommonModels.SendFailed + ((int)response.StatusCode));
                    }

                    // Returning here keeps a GET from also sending the JSON request below.
                    return;
                }

                using (var request = new HttpRequestMessage(new HttpMethod(method), settings.Url))
                {
                    request.Content = new StringContent(BuildJson(message), Encoding.UTF8, "application/json");

                    using (var resp = await _httpClient.SendAsync(request))
                    {
                        if (isTest && !resp.IsSuccessStatusCode)
                            throw new InvalidOperationException(Common.Localize.Instance.CommonModels.SendFailed + ((int)resp.StatusCode));
                    }
                }
            }
            catch (Exception)
            {
                // 测试必须把错误抛出去让设置页提示用户；真实告警失败则忽略、不影响其他渠道
                if (isTest)
                    throw;
            }
        }

        /// <summary>
        /// 把事件参数按 JSON 规范拼成文本（手工拼接，避免额外的序列化依赖）
        /// </summary>
        private static string BuildJson(SiteStatusUpdated message)
        {
            // Keys are always written in the same order and none is skipped. Null strings become
            // JSON null through AppendPair, and the numbers use the invariant culture, so 1234
            // never gains a group separator.
            var sb = new StringBuilder();

            sb.Append('{');
            AppendPair(sb, "siteId", message.SiteId);
            sb.Append(',');
            AppendPair(sb, "siteName", message.SiteName);
            sb.Append(',');
            AppendPair(sb, "url", message.Url);
            sb.Append(',');
            AppendPair(sb, "method", message.Method);
            sb.Append(',');
            AppendPair(sb, "previousStatus", message.PreviousStatus.ToString());
            sb.Append(',');
            AppendPair(sb, "newStatus", message.NewStatus.ToString());
            sb.Append(',');
            // A missing status code or response time is written as the bare literal null, not as a
            // quoted string.
            sb.Append("\"statusCode\":").Append(message.StatusCode.HasValue ? message.StatusCode.Value.ToString(CultureInfo.InvariantCulture) : "null").Append(',');
            sb.Append("\"responseTimeMs\":").Append(message.ResponseTimeMs.HasValue ? message.ResponseTimeMs.Value.ToString(CultureInfo.InvariantCulture) : "null").Append(',');
            AppendPair(sb, "error", message.Error);
            sb.Append(',');
            // In this format string T and Z are copied as literal characters, so the time is
            // written as stored and is not converted to UTC.
            AppendPair(sb, "checkedAt", message.CheckedAt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            sb.Append('}');

            return sb.ToString();
        }

        /// <summary>
        /// A null value gives an unquoted null. Any other value is escaped and quoted, so a"b
        /// becomes "a\"b".
        /// </summary>
        private static void AppendPair(StringBuilder sb, string key, string value)
        {
            sb.Append('"').Append(key).Append("\":");

            if (value == null)
            {
                sb.Append("null");
                return;
            }

            sb.Append('"').Append(EscapeJson(value)).Append('"');
        }

        /// <summary>
        /// 把拼好的查询参数追加到 Webhook URL 后面（GET / query string 方式）。
        /// URL 已有 "?" 则接 "&"，否则接 "?"；值走 UrlEncode 防注入。
        /// </summary>
        private static string BuildQueryUrl(string url, SiteStatusUpdated message)
        {
            var separator = url.Contains("?") ? "&" : "?";
            var sb = new StringBuilder(url);

            sb.Append(separator);
            // Null string fields are sent as empty values, not left out.
            sb.Append("siteId=").Append(WebUtility.UrlEncode(message.SiteId ?? string.Empty));
            sb.Append("&siteName=").Append(WebUtility.UrlEncode(message.SiteName ?? string.Empty));
            sb.Append("&url=").Append(WebUtility.UrlEncode(message.Url ?? string.Empty));
            sb.Append("&method=").Append(WebUtility.UrlEncode(message.Method ?? string.Empty));
            // Enum names are appended as they are, without URL encoding.
            sb.Append("&previousStatus=").Append(message.PreviousStatus);
            sb.Append("&newStatus=").Append(message.NewStatus);

            // Unlike the JSON body, optional numbers are left out entirely when they have no
            // value.
            if (message.StatusCode.HasValue)
                sb.Append("&statusCode=").Append(message.StatusCode.Value.ToString(CultureInfo.InvariantCulture));

            if (message.ResponseTimeMs.HasValue)
                sb.Append("&responseTimeMs=").Append(message.ResponseTimeMs.Value.ToString(CultureInfo.InvariantCulture));

            // The error parameter is left out when Error is null or empty.
            if (!string.IsNullOrEmpty(message.Error))
                sb.Append("&error=").Append(WebUtility.UrlEncode(message.Error));

            sb.Append("&checkedAt=").Append(WebUtility.UrlEncode(message.CheckedAt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)));

            return sb.ToString();
        }

        private static string EscapeJson(string value)
        {
            // Backslashes are escaped first so that the backslashes added by the later
            // replacements are not doubled.
            return (value ?? string.Empty)
                .Replace("\\", "\\\\")   // 转义反斜杠
                .Replace("\"", "\\\"")   // 转义双引号
                .Replace("\n", "\\n")    // 转义换行
                .Replace("\r", "\\r")    // 转义回车
                .Replace("\t", "\\t");   // 转义制表符
        }
    }
}
