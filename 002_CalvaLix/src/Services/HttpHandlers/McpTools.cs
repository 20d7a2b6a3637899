/*
 * Serves the tools an MCP client can call: the Schemas getter builds a fresh JSON array on every
 * read, describing each tool's name, text and input schema. Invoke takes a tool name and its JSON
 * arguments, refuses everything while the bridge is off, and refuses the write tools listed by
 * IsWrite while write access is off. It then reads typed arguments with defaults and hands them to
 * the matching handler, which answers with a JSON result object or a failure built through
 * McpEnvelope.Fail. Handlers that touch the dashboard run their work through CalvaLixMcpHost.OnUi
 * and first wait for the dashboard view model. Small helpers shape sites and check events into
 * JSON, normalise timestamps to UTC, and validate URLs and status-code lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;

using Mcp.Bridge;
using Newtonsoft.Json.Linq;

using CalvaLix.Common.Helpers;
using CalvaLix.Misc;
using CalvaLix.Services.Stats;
using CalvaLix.ViewModels;
using CalvaLix.ViewModels.Dashboard;

namespace CalvaLix.Services.HttpHandlers
{
    /// <summary>
    /// The LLM-facing tool catalogue, the other half of the MCP wire format
    /// that <see cref="Mcp.Bridge.McpEnvelope"/> owns framing for: each
    /// tool's schema, and the dispatch from a tool name to its handler.
    /// </summary>
    internal static partial class McpTools
    {
        // ---------------------------------------------------------------
        //  The catalogue
        // ---------------------------------------------------------------

        public static JArray Schemas => new JArray
        {
            Tool("list_sites",
                 "List every uptime monitor — the ones you have added locally " +
                 "and, in a multi-user deployment, the ones everyone shares. " +
                 "Returns name, url, current status and check interval. This is " +
                 "usually the first tool to call: it is what you need before any " +
                 "of the site_id parameters below will mean anything.",
                 Properties(),
                 null),

            Tool("find_sites",
                 "Find monitors by their current status, or by text in their name or url.",
                 Properties(
                     Property("status", "string",
                              "Only monitors with this status, e.g. online or offline."),
                     Property("query", "string",
                              "Only monitors whose name or url contains this text.")),
                 new string[0]),

            Tool("get_reliability_stats",
                 "Headline figures for one monitor over a window: `up_score` " +
                 "(0-100, the heatmap's own measure of how much of the window was " +
                 "healthy), total and average downtime, and the largest bucket of " +
                 "³⁶⁰‑day windows are truncated to what was actually recorded.",
                 Properties(
                     Property("site_id", "string",
                              "The `site_id` of the site, as returned by list_sites."),
                     Property("days", "integer",
                              "How many days to look back.")),
                 new[] { "site_id" }),

            Tool("check_history",
                 "The most recent check results across all monitors, flattened to " +
                 "one line per site: status transitions with their status code and " +
                 "response time. This is how you answer \"what happened while I " +
                 "was away\" — the headline figures in reliability statistics tell " +
                 "you *that* something was wrong, this tells you *which* site was " +
                 "wrong and how.",
                 Properties(
                     Property("monitor_id", "string",
                              "Restrict the history to one monitor."),
                     Property("hours", "integer",
                              "How many hours to look back."),
                     Property("limit", "integer",
                              "How many events to return, newest first. Capped at 200.")),
                 new string[0]),

            Tool("get_uptime_summary",
                 "Uptime over the heatmap's window, for one monitor or for all of them: " +
                 "uptime percentage, hours down, how many separate incidents there " +
                 "were and how many buckets held data.",
                 Properties(
                     Property("monitor_id", "string",
                              "Restrict the summary to one monitor."),
                     Property("timeline", "boolean",
                              "true to include the buckets themselves.")),
                 new string[0]),

            Tool("check_site_now",
                 "Queue an immediate check of one monitor. Returns at once; the " +
                 "check itself runs on the site's own worker, exactly as for an " +
                 "automatic check, so the result lands in the same place and " +
                 "appears under incidents in the normal way. Useful when a " +
                 "maintenance window has just ended and there is no need to wait " +
                 "out the interval.",
                 Properties(
                     Property("site_id", "string",
                              "The `site_id` of the site, as returned by list_sites.")),
                 new[] { "site_id" }),

            Tool("add_site",
                 "Add a new uptime monitor. Needs write access.",
                 Properties(
                     Property("url", "string",
                              "The address to check."),
                     Property("name", "string",
                              "A display name for the monitor."),
                     Property("interval_seconds", "integer",
                              "Seconds between checks."),
                     Property("timeout_seconds", "integer",
                              "Seconds before a check counts as failed."),
                     Property("expected_statuses", "string",
                              "Comma-separated HTTP status codes that count as up."),
                     Property("headers", "string",
                              "Extra request headers to send with each check.")),
                 new[] { "url" }),

            Tool("update_site",
                 "Change the settings of an existing monitor. Needs write access.",
                 Properties(
                     Property("site_id", "string",
                              "The `site_id` of the site, as returned by list_sites."),
                     Property("name", "string",
                              "A new display name."),
                     Property("url", "string",
                              "A new address to check."),
                     Property("interval_seconds", "integer",
                              "New seconds between checks."),
                     Property("timeout_seconds", "integer",
                              "New seconds before a check counts as failed."),
                     Property("expected_statuses", "string",
                              "New comma-separated HTTP status codes that count as up."),
                     Property("headers", "string",
                              "New extra request headers to send with each check.")),
                 new[] { "site_id" }),

            Tool("pause_site",
                 "Pause an uptime monitor so it stops checking. Set `paused` to " +
                 "false to resume it. Pausing is not deletion: the site keeps its " +
                 "history and its place in statistics. Needs write access.",
                 Properties(
                     Property("site_id", "string",
                              "The `site_id` of the site, as returned by list_sites."),
                     Property("paused", "boolean",
                              "true to pause, false to resume.")),
                 new[] { "site_id" }),

            Tool("remove_site",
                 "Remove a monitor from the dashboard so it is no longer checked. " +
                 "Needs write access.",
                 Properties(
                     Property("site_id", "string",
                              "The `site_id` of the site, as returned by list_sites.")),
                 new[] { "site_id" }),

            Tool("show_site",
                 "Bring the window up and select one monitor on the dashboard.",
                 Properties(
                     Property("site_id", "string",
                              "The `site_id` of the site, as returned by list_sites.")),
                 new[] { "site_id" }),

            Tool("bridge_status",
                 "Report the state of the bridge.",
                 Properties(),
                 null),
        };

        /// <summary>
        /// Whether a tool changes anything; those need write access.
        /// </summary>
        public static bool IsWrite(string name) =>
            name == "add_site" || name == "update_site" || name == "pause_site"
            || name == "remove_site" || name == "check_site_now";

        // ---------------------------------------------------------------
        //  Dispatch
        // ---------------------------------------------------------------

        /// <summary>
        /// Invoke a tool and return the JSON-RPC <c>result</c> body.
        /// </summary>
        public static async Task<JObject> Invoke(string name, JToken args)
        {
            // The bridge switch is checked before anything else, so while it is off even read
            // tools and unknown names get the same bridge_disabled failure.
            if (!CalvaLixMcpHost.Enabled)
            {
                return Fail("bridge_disabled",
                    "The MCP bridge has been switched off in Settings. Switch it on there first.");
            }
            // Only names that IsWrite lists are held back here, so read tools keep working while
            // write access is off. check_site_now counts as a write, so queuing a check is blocked
            // too.
            if (IsWrite(name) && !CalvaLixMcpHost.WriteEnabled)
            {
                return Fail("write_disabled",
                    "Write access is off. Switch it on in Settings → Bridge write access.");
            }

            // Arguments are read with McpEnvelope helpers that take a fallback, so a missing
            // optional argument becomes the default written at each call. A missing site_id is
            // passed on as whatever Str returns, and the handler deals with it.
            switch (name)
            {
                case "list_sites":
                    return await ListSites();

                case "find_sites":
                    return await FindSites(
                        McpEnvelope.Str(args, "status"),
                        McpEnvelope.Str(args, "query"));

                // With no days argument the stats window is 10 days.
                case "get_reliability_stats":
                    return await GetReliabilityStats(
                        McpEnvelope.Str(args, "site_id"),
                        McpEnvelope.Int(args, "days", 10));

                // With no arguments, history covers the last 24 hours and asks for 50 events.
                case "check_history":
                    return await CheckHistory(
                        McpEnvelope.Str(args, "monitor_id"),
                        McpEnvelope.Int(args, "hours", 24),
                        McpEnvelope.Int(args, "limit", 50));

                case "get_uptime_summary":
                    return await GetUptimeSummary(
                        McpEnvelope.Str(args, "monitor_id"),
                        McpEnvelope.Bool(args, "timeline", false));

                case "check_site_now":
                    return await CheckSiteNow(McpEnvelope.Str(args, "site_id"));

                case "add_site":
                    return await AddSite(args);

                case "update_site":
                    return await UpdateSite(args);

                // A pause_site call with no paused argument pauses. The site is resumed only when
                // paused is given as false.
                case "pause_site":
                    return await SetPaused(
                        McpEnvelope.Str(args, "site_id"),
                        McpEnvelope.Bool(args, "paused", true));

                case "remove_site":
                    return await RemoveSite(McpEnvelope.Str(args, "site_id"));

                case "show_site":
                    return await ShowSite(McpEnvelope.Str(args, "site_id"));

                case "bridge_status":
                    return await BridgeStatus();

                // Unrecognised names get a failure payload rather than an exception, and the name
                // is echoed back in the message.
                default:
                    return Fail("unknown_tool", $"No CalvaLix bridge tool called '{name}'.");
            }
        }

        // ---------------------------------------------------------------
        //  Read tools
        // ---------------------------------------------------------------

        /// <summary>
        /// Uptime figures over a run of heatmap buckets. A run of offline or
        /// degraded buckets counts as one incident.
        /// </summary>
        static JObject Summarise(
            string siteId, string name, IReadOnlyList<HeatmapBucket> buckets, bool includeTimeline)
        {
            // Buckets in the NotTracking state are left out of every minute total, so time the app
            // was not watching neither helps nor hurts the uptime figure.
            List<HeatmapBucket> measured =
                buckets.Where(bucket => bucket.State != HeatmapState.NotTracking).ToList();
            // Seconds are turned into whole minutes bucket by bucket, so each bucket drops its
            // leftover seconds. A bucket with 119 tracked seconds adds 1 minute, not 1.98.
            int totalMinutes = measured.Sum(bucket => bucket.TrackedSeconds / 60);
            int downMinutes = measured.Sum(bucket => bucket.OfflineSeconds / 60);

            // Incidents are counted across all buckets, including untracked ones. A NotTracking
            // bucket resets wasDown, so an outage on both sides of a gap counts twice. For
            // example, Offline, Degraded, Online, Offline gives 2 incidents, and Offline,
            // NotTracking, Offline also gives 2.
            int incidents = 0;
            bool wasDown = false;
            foreach (HeatmapBucket bucket in buckets)
            {
                // Degraded is counted as down only for incidents. The minute totals use
                // OfflineSeconds alone.
                bool down = bucket.State == HeatmapState.Offline
                            || bucket.State == HeatmapState.Degraded;
                if (down && !wasDown)
                    incidents++;
                wasDown = down;
            }

            // Uptime is null rather than 100 when nothing was measured, which avoids dividing by
            // zero. For example, 600 tracked and 30 offline minutes give 100 × 570 / 600 = 95.0
            // uptime, 0.5 hours down and 10.0 hours measured.
            JObject summary = new JObject
            {
                ["uptime"]           = totalMinutes == 0
                                           ? JValue.CreateNull()
                                           : (JToken)Math.Round(100d * (totalMinutes - downMinutes) / totalMinutes, 2),
                ["hours_down"]       = Math.Round(downMinutes / 60d, 1),
                ["incidents"]        = incidents,
                ["buckets_measured"] = measured.Count,
                ["buckets_empty"]    = buckets.Count - measured.Count,
                ["hours_measured"]   = Math.Round(totalMinutes / 60d, 1),
            };

            // Identity fields are added only when known, so a summary over every monitor can be
            // built with null site id and name.
            if (siteId != null)
                summary["monitor_id"] = siteId;
            if (name != null)
                summary["name"] = name;
            // The timeline repeats every bucket, including untracked ones, in input order. That
            // way the caller can line it up against the heatmap.
            if (includeTimeline)
            {
                summary["timeline"] = new JArray(buckets
                    .Select(bucket => (object)new JObject
                    {
                        // The state is the enum member name in lower case, e.g. notracking,
                        // offline or degraded.
                        ["state"]        = bucket.State.ToString().ToLowerInvariant(),
                        ["minutes"]      = bucket.TrackedSeconds / 60,
                        ["down_minutes"] = bucket.OfflineSeconds / 60,
                    })
                    .ToArray());
            }

            return summary;
        }

        // ---------------------------------------------------------------
        //  Write tools
        // ---------------------------------------------------------------

        static async Task<JObject> RemoveSite(string siteId)
        {
            // The site is looked up before touching the UI. An unknown id returns the not-found
            // payload that TryFindSite produced and never raises the window.
            if (!TryFindSite(siteId, out var site, out JObject notFound))
                return notFound;

            // The dashboard work is handed to CalvaLixMcpHost.OnUi and its JSON result is awaited
            // and returned unchanged.
            return await CalvaLixMcpHost.OnUi<JObject>(async () =>
            {
                // Here a dashboard that cannot be reached is a failure, because removal goes
                // through the dashboard's own command. ShowSite treats the same case as a partial
                // success.
                DashboardViewModel vm = await WhenDashboardReady();
                if (vm == null)
                    return Fail("unavailable", "The window is too busy changing its view to be scripted right now.");
                SiteItemVm item = vm.Items.FirstOrDefault(i => i.Model.Id == site.Id);
                if (item == null)
                    return Fail("stale", "That site was deleted just a moment ago.");

                // The item is made the selection before RemoveSiteCommand runs with it as the
                // parameter, so the command sees it both ways.
                vm.SelectedItem = item;
                vm.RemoveSiteCommand.Execute(item);

                // The reply states can_undo as false. The name falls back to the URL when the site
                // has no display name.
                return new JObject
                {
                    ["ok"]         = true,
                    ["removed"]    = true,
                    ["can_undo"]   = false,
                    ["monitor_id"] = site.Id,
                    ["name"]       = site.Name ?? site.Url,
                    ["note"]       = "The monitor has been removed from the dashboard.",
                };
            });
        }

        /// <summary>
        /// Looks the site up, raises the window, and selects the site on the dashboard if both can
        /// be found. It reports how far it got rather than failing.
        /// </summary>
        static async Task<JObject> ShowSite(string siteId)
        {
            if (!TryFindSite(siteId, out var site, out JObject notFound))
                return notFound;

            // Like removal, the view-model work goes through CalvaLixMcpHost.OnUi.
            return await CalvaLixMcpHost.OnUi<JObject>(async () =>
            {
                // A null dashboard or a missing item leaves the selection untouched. The reply
                // then says so through dashboard_shown and selected, still with ok true.
                DashboardViewModel vm = await WhenDashboardReady();
                SiteItemVm item = vm != null
                    ? vm.Items.FirstOrDefault(i => i.Model.Id == site.Id)
                    : null;
                if (item != null)
                    vm.SelectedItem = item;

                return new JObject
                {
                    ["ok"]               = true,
                    ["dashboard_shown"]  = vm != null,
                    ["selected"]         = item != null,
                    ["monitor_id"]       = site.Id,
                    ["name"]             = site.Name ?? site.Url,
                };
            });
        }

        /// <summary>
        /// Bring the window to life and wait until its content is the
        /// dashboard — <see cref="DashboardViewModel.Current"/> is null
        /// while settings or about are on screen, and null does not say
        /// whether the dashboard is being rebuilt or genuinely absent.
        /// </summary>
        static async Task<DashboardViewModel> WhenDashboardReady()
        {
            // The window is brought out of the tray first, so a tool that changes the selection
            // does so in a visible window.
            RaiseUi();
            MainWindowViewModel window = MainWindowViewModel.Current;
            DashboardViewModel dashboard;

            // Knowing which dashboard existed *before* the switch is what
            // tells the rebuilt one apart.
            if (window?.IsSettingsOpen == true)
            {
                // The dashboard current before the switch is kept so the loop below can tell a
                // newly built dashboard from the old one. Without it, the old instance could be
                // returned before the rebuild replaced it.
                dashboard = DashboardViewModel.Current;
                window.ShowDashboard();

                // The wait is bounded at 40 dispatcher yields. If no new dashboard shows up by
                // then, the method falls through and returns whatever Current holds, which may be
                // null or the old instance.
                for (int i = 0; i < 40; i++)
                {
                    DashboardViewModel now = DashboardViewModel.Current;
                    if (now != null && now != dashboard)
                        return now;

                    // Yielding at Background priority lets the dispatcher run higher-priority
                    // queued work first, which can include the view switch. So this loop has to
                    // run on the dispatcher's own thread.
                    await Dispatcher.Yield(DispatcherPriority.Background);
                }
            }

            // When settings were not open, no switch is made and Current is returned at once. This
            // is null while another non-dashboard view is showing.
            return DashboardViewModel.Current;
        }

        static string HostOf(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            return Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) ? uri.Host : null;
        }

        /// <summary>
        /// The text after the last '@', or null when there is none.
        /// </summary>
        static string PartAfterAt(string value)
        {
            // Blank input returns null before any search.
            if (string.IsNullOrWhiteSpace(value))
                return null;

            // The last '@' is used, so for x@y@z the result is z. A trailing '@', as in "name@",
            // also returns null, so the result is never an empty string.
            int at = value.LastIndexOf('@');
            if (at < 0 || at >= value.Length - 1)
                return null;

            return value.Substring(at + 1);
        }

        static DateTime AsUtc(DateTime value)
        {
            // Converts a timestamp to UTC according to its Kind, so every timestamp written to
            // JSON is in UTC.
            DateTimeKind kind = value.Kind;
            if (kind == DateTimeKind.Utc)
                return value;

            // Local values are converted with the machine's time zone. Unspecified values below
            // are only relabelled as UTC, not shifted.
            if (kind == DateTimeKind.Local)
                return value.ToUniversalTime();

            // Older stored rows came through with an unspecified kind.
            return DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        /// <summary>ISO-8601, always UTC, always with the 'Z'.</summary>
        static string Iso(DateTime instant) => AsUtc(instant).ToString("o");

        /// <summary>
        /// Clamps a value into an inclusive range. For example, ClipInt(500, 1, 200) gives 200 and
        /// ClipInt(0, 1, 200) gives 1. The caller must pass low no greater than high, otherwise
        /// high wins for values above it.
        /// </summary>
        static int ClipInt(int value, int low, int high)
        {
            if (value < low) return low;
            if (value > high) return high;
            return value;
        }

        // ---------------------------------------------------------------
        //  Payload construction
        // ---------------------------------------------------------------

        static JObject Fail(string code, string message)
        {
            // All failures go through McpEnvelope.Fail, so the error shape matches the one the
            // envelope code uses.
            return McpEnvelope.Fail(code, message);
        }

        /// <summary>
        /// Builds one catalogue entry as name, description and a JSON-Schema object whose
        /// properties come from Properties().
        /// </summary>
        static JObject Tool(string name, string description, JObject properties, string[] required)
        {
            JObject inputSchema = new JObject
            {
                ["type"]       = "object",
                ["properties"] = properties,
            };
            // A null required list becomes an empty array, so every schema carries a required key.
            inputSchema["required"] = new JArray(required ?? new string[0]);

            return new JObject
            {
                ["name"]        = name,
                ["description"] = description,
                ["inputSchema"] = inputSchema,
            };
        }

        /// <summary>
        /// Wraps the given properties into one JSON object. With no arguments it yields {}, which
        /// is what the parameterless tools use.
        /// </summary>
        static JObject Properties(params JProperty[] properties)
        {
            // The cast to object makes the array bind to JObject's params content constructor,
            // which adds each JProperty as a member.
            return new JObject(properties.Cast<object>().ToArray());
        }

        /// <summary>
        /// Produces name: { type, description }, the per-argument shape JSON Schema expects.
        /// </summary>
        static JProperty Property(string name, string type, string description)
        {
            return new JProperty(name, new JObject
            {
                ["type"]        = type,
                ["description"] = description,
            });
        }

        /// <summary>
        /// Shapes a site for clients. The name falls back to the URL, the status is the lower-cased
        /// enum name, and times go through Iso. Missing response time and status code become
        /// explicit JSON nulls rather than absent keys.
        /// </summary>
        static JObject Projection(CalvaLix.Models.Sites.Site site) => new JObject
        {
            ["site_id"]          = site.Id,
            ["name"]             = site.Name ?? site.Url,

            ["url"]              = site.Url,
            ["status"]           = site.LastStatus.ToString().ToLowerInvariant(),
            ["paused"]           = site.IsPaused,
            ["paused_at"]        = site.PausedAtUtc.HasValue ? Iso(site.PausedAtUtc.Value) : null,
            ["interval_seconds"] = site.IntervalSeconds,

            ["last_checked"]     = site.LastCheckedAt.HasValue ? Iso(site.LastCheckedAt.Value) : null,
            ["response_time_ms"] = site.LastResponseTimeMs.HasValue ? (JToken)site.LastResponseTimeMs.Value : JValue.CreateNull(),
            ["status_code"]      = site.LastStatusCode.HasValue ? (JToken)site.LastStatusCode.Value : JValue.CreateNull(),
            ["last_error"]       = site.LastError,
        };

        /// <summary>
        /// Shapes one status transition. from_value and to_value are lower-cased enum names of the
        /// previous and new status, and the timestamp is normalised to UTC by Iso.
        /// </summary>
        static JObject Projection(CalvaLix.Models.Sites.SiteCheckEvent check) => new JObject
        {
            ["at"]          = Iso(check.At),
            ["monitor_id"]  = check.SiteId,
            ["name"]        = check.SiteName,

            ["url"]         = check.Url,
            ["from_value"]  = check.PreviousStatus.ToString().ToLowerInvariant(),
            ["to_value"]    = check.NewStatus.ToString().ToLowerInvariant(),
            ["status_code"] = check.StatusCode.HasValue ? (JToken)check.StatusCode.Value : JValue.CreateNull(),
            ["response_time_ms"] = check.ResponseTimeMs.HasValue ? (JToken)check.ResponseTimeMs.Value : JValue.CreateNull(),
            ["error"]       = check.Error,
        };


        // ---------------------------------------------------------------
        //  Container plumbing
        // ---------------------------------------------------------------

        /// <summary>Resolve from the container, or null when nothing is
        /// registered.</summary>
        static T Resolve<T>() where T : class
        {
            // Any exception from the container, not only a missing registration, is swallowed and
            // reported as null, so callers must check for null.
            try { return ContainerService.GetContainer().Resolve<T>(); }
            catch (Exception) { return null; }
        }


        /// <summary>
        /// True for an absolute http(s) URL; otherwise <paramref name="error"/>
        /// holds the failure to return.
        /// </summary>
        static bool IsMonitorLocationUrl(string location, out JObject error)
        {
            // error is reset first so that it is null whenever the method returns true.
            error = null;
            if (!string.IsNullOrWhiteSpace(location)
                && Uri.TryCreate(location.Trim(), UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return true;
            }

            error = Fail("invalid_params",
                "url must be an absolute http(s) URL whose authority is the monitor host " +
                "(e.g. https://example.TLD/path).");
            return false;
        }

        static bool TryParseExpectedStatuses(
            string expectedStatusesCsv, out List<int> statuses, out JObject error)
        {
            statuses = null;
            error = null;

            // A missing argument returns true with null statuses, which is different from the
            // empty list returned for a blank string. A caller can therefore tell "leave as is"
            // apart from "set to none".
            if (expectedStatusesCsv == null)
                return true; // optional param omitted

            // Whitespace-only input counts as an explicit empty list.
            if (string.IsNullOrWhiteSpace(expectedStatusesCsv))
            {
                statuses = new List<int>();
                return true;
            }

            var parsed = new List<int>();
            // Commas, spaces and semicolons all separate codes, and empty pieces are dropped. So
            // "200, 301;404" yields 200, 301 and 404, and duplicates are kept.
            foreach (string token in expectedStatusesCsv.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A code must parse as an integer from 100 to 599. One bad token, such as "abc" or
                // "99", rejects the whole list and leaves statuses null.
                if (!int.TryParse(token.Trim(), out int status) || status < 100 || status > 599)
                {
                    error = Fail("invalid_params",
                        "expected_statuses must be a comma-separated list of valid HTTP status codes.");
                    return false;
                }

                parsed.Add(status);
            }

            statuses = parsed;
            return true;
        }

        /// <summary>
        /// Bring the window out of the tray.
        /// </summary>
        static void RaiseUi()
        {
            // Does nothing when no main window view model exists.
            var window = MainWindowViewModel.Current;
            if (window != null) window.ShowFromTray();
        }
    }
}
