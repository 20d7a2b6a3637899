/*
 * Serves a status web page and a JSON list of the monitored sites through an embedded HTTP server
 * registered under the "status" handler id. The page comes from a resource template whose
 * placeholders are filled on each request with a theme-dependent colour, a flag saying whether a
 * password is set, and the handler path. The sites endpoint first checks an optional password sent
 * in the query string, then writes JSON assembled by hand with a StringBuilder. Both kinds of
 * response set a UTF-8 content type, a byte-accurate Content-Length and no-store caching.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using NeatView.Misc;
using RalroRel.HttpServer;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Settings;
using CalvaLix.Models.Sites;
using CalvaLix.Properties;
using CalvaLix.Services.Monitoring;
using HttpHeader = RalroRel.HttpServer.HttpHeader;

namespace CalvaLix.Services.StatusServer.Implementation
{
    internal class StatusServerHandler : IHttpController
    {
        private readonly ISitesService _sitesService;
        private readonly ISettingService _settingService;
        private readonly string _httpRequestHandlerId;

        public StatusServerHandler(ISitesService sitesService, ISettingService settingService)
        {
            _sitesService = sitesService;
            _settingService = settingService;
            // This fixed id is also used by ServePage to build the "/status/" path it writes into
            // the page.
            _httpRequestHandlerId = "status";
        }

        public string HttpRequestHandlerId => _httpRequestHandlerId;

        public Task LogRequestError(Exception exception)
        {
            // Request errors are dropped: the method returns a completed task and records nothing.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Both "/" and "/index.html" render the same page.
        /// </summary>
        [HttpMethod("GET", "/")]
        public Task Index(HttpRequestArgs args)
        {
            return ServePage(args);
        }

        [HttpMethod("GET", "/index.html")]
        public Task IndexHtml(HttpRequestArgs args)
        {
            return ServePage(args);
        }

        [HttpMethod("GET", "/api/sites")]
        public Task ApiSites(HttpRequestArgs args)
        {
            // Settings are read on every request, so a password change applies to the next call.
            var settings = _settingService.GetSettings<SettingsHttpServer>();
            var password = settings.Password ?? string.Empty;
            var variables = args.Request.QueryVariables;
            // If the query collection or its value is null, the provided password becomes an empty
            // string.
            var provided = variables?["password"] ?? string.Empty;

            // An empty configured password turns the check off; otherwise the query value must
            // equal it exactly, with case sensitivity. The rejection is written as a JSON body.
            if (!string.IsNullOrEmpty(password) && provided != password)
            {
                WriteJson(args, "{\"error\":\"Unauthorized\"}");
                return Task.CompletedTask;
            }

            WriteJson(args, Serialize(_sitesService.GetAll()));
            return Task.CompletedTask;
        }

        private Task ServePage(HttpRequestArgs args)
        {
            var settings = _settingService.GetSettings<SettingsHttpServer>();

            // The live indicator colour is resolved at render time from the current theme.
            var light = AppSkin.Current.IsLight;
            // The colour is chosen per request, so a theme switch shows up on the next page load.
            var liveText = light ? "#FF0000" : "#FFFFFF";

            // Only whether a password exists is written into the page, never its value.
            var password = !string.IsNullOrEmpty(settings.Password);
            // Replace substitutes every occurrence. The colour is HTML-encoded, and the handler id
            // is framed with slashes, giving "/status/".
            var html = Resources.CalvaLixStatus
                .Replace("__LIVE_TEXT__", WebUtility.HtmlEncode(liveText))
                .Replace("__PASSWORD_FLAG__", password ? "true" : "false")
                .Replace("__HANDLER_ID__", "/" + HttpRequestHandlerId + "/");

            WriteHtml(args, html);
            return Task.CompletedTask;
        }

        private static void WriteHtml(HttpRequestArgs args, string html)
        {
            // Content-Length counts encoded bytes, not characters; a name containing "é" adds two
            // bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(html);
            // All headers are added before the body is written.
            args.Response.Headers.Add(new HttpHeader("Content-Type", "text/html; charset=utf-8"));
            args.Response.Headers.Add(new HttpHeader("Content-Length", bytes.Length.ToString(CultureInfo.InvariantCulture)));
            args.Response.Headers.Add(new HttpHeader("Cache-Control", "no-store"));
            using (var ms = new MemoryStream(bytes))
                args.Response.Write(ms);
        }

        private static void WriteJson(HttpRequestArgs args, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            args.Response.Headers.Add(new HttpHeader("Content-Type", "application/json; charset=utf-8"));
            args.Response.Headers.Add(new HttpHeader("Content-Length", bytes.Length.ToString(CultureInfo.InvariantCulture)));
            args.Response.Headers.Add(new HttpHeader("Cache-Control", "no-store"));
            using (var ms = new MemoryStream(bytes))
                args.Response.Write(ms);
        }

        private static string Serialize(IReadOnlyList<Site> sites)
        {
            // Output shape: {"generatedAtUtc":"<round-trip time>","sites":[{...},{...}]}.
            var sb = new StringBuilder("{\"generatedAtUtc\":\"");
            sb.Append(DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            sb.Append("\",\"sites\":[");
            // Descending on a bool puts Offline sites (true) first, then orders by name; the
            // stable sort keeps the incoming order for equal names.
            var list = sites.OrderByDescending(s => s.LastStatus == SiteStatus.Offline).ThenBy(s => s.Name).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                AppendSite(sb, list[i]);
            }
            sb.Append("]}");
            return sb.ToString();
        }

        private static void AppendSite(StringBuilder sb, Site s)
        {
            sb.Append('{');
            AppendField(sb, "id", s.Id);
            sb.Append(',');
            // The name falls back to Url, then to "(unnamed)", so it is never JSON null.
            AppendField(sb, "name", s.Name ?? s.Url ?? "(unnamed)");
            sb.Append(',');
            AppendField(sb, "url", s.Url ?? string.Empty);
            sb.Append(',');
            AppendField(sb, "method", s.Method ?? "GET");
            sb.Append(',');
            // The status is written as the enum member's name.
            AppendField(sb, "status", s.LastStatus.ToString());
            sb.Append(',');
            sb.Append("\"paused\":").Append(s.IsPaused ? "true" : "false").Append(',');
            sb.Append("\"interval\":").Append(s.IntervalSeconds).Append(',');
            // Missing numbers become the bare literal null, and present ones are formatted with
            // the invariant culture.
            sb.Append("\"httpCode\":").Append(s.LastStatusCode.HasValue ? s.LastStatusCode.Value.ToString(CultureInfo.InvariantCulture) : "null").Append(',');
            sb.Append("\"responseMs\":").Append(s.LastResponseTimeMs.HasValue ? s.LastResponseTimeMs.Value.ToString(CultureInfo.InvariantCulture) : "null").Append(',');
            AppendField(sb, "error", s.LastError);
            sb.Append(',');
            // The "o" round-trip format is used; whether a suffix such as Z appears depends on the
            // value's Kind.
            AppendField(sb, "checked", s.LastCheckedAt.HasValue ? s.LastCheckedAt.Value.ToString("o", CultureInfo.InvariantCulture) : null);
            sb.Append('}');
        }

        private static void AppendField(StringBuilder sb, string key, string value)
        {
            // Keys are written without escaping, so callers pass only plain literals.
            sb.Append('"').Append(key).Append("\":");
            if (value == null)
            {
                sb.Append("null");
                return;
            }
            // A null value becomes bare null, while an empty string becomes "".
            sb.Append('"').Append(Escape(value)).Append('"');
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t").Replace("<", "\\u003c").Replace(">", "\\u003e");
        }
    }
}
