/*
 * Implements the MCP tools on the app's own services. Each tool returns a JObject with "ok" true
 * on success, or a failure object with a code and message. The read tools list and filter sites,
 * replay recorded status changes into downtime figures, list recent check events and summarise the
 * heatmap. The write tools add, update, pause or immediately check a site. Services come from
 * Resolve, and several read tools treat a missing sites or stats service as no data instead of
 * failing. Site lookups go through TryFindSite, whose not-found failure each tool returns
 * unchanged. Every result is built synchronously and wrapped in a completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;
using CalvaLix.Misc;
using CalvaLix.Models.Sites;
using CalvaLix.Services.Monitoring;
using CalvaLix.Services.Stats;

namespace CalvaLix.Services.HttpHandlers
{
    /// <summary>
    /// The tools that read the sites and their history, and those that add, change, pause or
    /// check them, through the app's own services.
    /// </summary>
    internal static partial class McpTools
    {
        static Task<JObject> ListSites()
        {
            // A missing sites service reads as no sites, so the result is count 0 rather than a
            // failure.
            IReadOnlyList<Site> sites = Resolve<ISitesService>()?.GetAll() ?? new List<Site>();
            return Task.FromResult(new JObject
            {
                ["ok"]    = true,
                ["count"] = sites.Count,
                ["sites"] = new JArray(sites.Select(site => (object)Projection(site)).ToArray()),
            });
        }

        static Task<JObject> FindSites(string status, string query)
        {
            // The filters below are chained Where calls that are evaluated only at ToList.
            IEnumerable<Site> sites = Resolve<ISitesService>()?.GetAll() ?? new List<Site>();
            // "paused" matches paused sites; any other status is compared with the site's last one.
            if (!string.IsNullOrWhiteSpace(status))
            {
                string wanted = status.Trim().ToLowerInvariant();
                // Compares with the lowercased enum name, so "online", "Offline" or "unknown"
                // match. The status filter does not exclude paused sites, so a paused site still
                // matches its last status.
                sites = sites.Where(site => wanted == "paused" ? site.IsPaused : site.LastStatus.ToString().ToLowerInvariant() == wanted);
            }

            if (!string.IsNullOrWhiteSpace(query))
            {
                string needle = query.Trim();
                // A substring match on name or URL that ignores case; for example, "shop" matches
                // a site named "ShopFront".
                sites = sites.Where(site => (site.Name ?? string.Empty).IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0
                                            || (site.Url ?? string.Empty).IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            List<Site> found = sites.ToList();
            return Task.FromResult(new JObject
            {
                ["ok"]    = true,
                ["count"] = found.Count,
                ["sites"] = new JArray(found.Select(site => (object)Projection(site)).ToArray()),
            });
        }

        /// <summary>
        /// Downtime over the window from the recorded status changes; the window starts no earlier
        /// than the day the site was added.
        /// </summary>
        static Task<JObject> GetReliabilityStats(string siteId, int days)
        {
            if (!TryFindSite(siteId, out var site, out JObject notFound))
                return Task.FromResult(notFound);

            DateTime now = DateTime.UtcNow;
            // days is clipped to 1..360 first, so 0 gives a one-day window and 1000 gives 360
            // days.
            DateTime from = now.AddDays(-ClipInt(days, 1, 360));
            DateTime added = AsUtc(site.DateAdded);
            // For a site added two days ago and days 30, the window starts when the site was
            // added, so time before the site existed is not counted.
            if (added > from) from = added;

            IStatsService stats = Resolve<IStatsService>();
            List<SiteCheckEvent> events = stats == null
                ? new List<SiteCheckEvent>()
                : stats.GetForSite(site.Id, from.AddDays(-30), now).OrderBy(e => e.At).ToList();

            // The status carried into the window is the last change before it.
            SiteStatus state = events.LastOrDefault(e => AsUtc(e.At) <= from)?.NewStatus ?? SiteStatus.Unknown;
            // If no change falls in those 30 days, the state starts as Unknown, and Unknown time
            // never counts as downtime. The cursor marks where the current state began.
            DateTime cursor = from;
            var outages = new List<double>();
            double current = 0;
            foreach (SiteCheckEvent change in events.Where(e => AsUtc(e.At) > from))
            {
                DateTime at = AsUtc(change.At);
                // Time is credited to the state that held until this change; for example, Offline
                // at 10:00 followed by Online at 10:05 adds 300 seconds.
                if (state == SiteStatus.Offline) current += (at - cursor).TotalSeconds;
                // An outage closes at the first change away from Offline; a repeated Offline event
                // keeps the same outage growing.
                if (state == SiteStatus.Offline && change.NewStatus != SiteStatus.Offline)
                {
                    outages.Add(current);
                    current = 0;
                }

                state = change.NewStatus;
                cursor = at;
            }

            // An outage still open now is counted up to now and adds one more incident.
            if (state == SiteStatus.Offline)
            {
                current += (now - cursor).TotalSeconds;
                outages.Add(current);
            }

            // At least one second, so the percentage below never divides by zero.
            double window = Math.Max(1, (now - from).TotalSeconds);
            double down = outages.Sum();
            // Worked example: a 30-day window of 2,592,000 s with outages of 1,800 s and 600 s
            // gives up_score 99.91, 2 incidents, total 2,400 s, average 1,200 s and longest 1,800
            // s.
            return Task.FromResult(new JObject
            {
                ["ok"]                       = true,
                ["site_id"]                  = site.Id,
                ["name"]                     = site.Name ?? site.Url,
                ["from"]                     = Iso(from),
                ["to"]                       = Iso(now),
                ["up_score"]                 = Math.Round(100d * (window - down) / window, 2),
                ["incidents"]                = outages.Count,
                ["total_downtime_seconds"]   = (long)down,
                ["average_downtime_seconds"] = outages.Count == 0 ? 0 : (long)(down / outages.Count),
                ["longest_downtime_seconds"] = outages.Count == 0 ? 0 : (long)outages.Max(),
            });
        }

        static Task<JObject> CheckHistory(string monitorId, int hours, int limit)
        {
            IStatsService stats = Resolve<IStatsService>();
            DateTime now = DateTime.UtcNow;
            // hours is clipped to 1..8640, which is 360 days.
            DateTime from = now.AddHours(-ClipInt(hours, 1, 24 * 360));
            IReadOnlyList<SiteCheckEvent> events;
            if (string.IsNullOrWhiteSpace(monitorId))
            {
                // Without a monitor id, the events of all sites in the window are read.
                events = stats?.GetAll(from, now) ?? new List<SiteCheckEvent>();
            }
            else
            {
                if (!TryFindSite(monitorId, out var site, out JObject notFound))
                    return Task.FromResult(notFound);
                events = stats?.GetForSite(site.Id, from, now) ?? new List<SiteCheckEvent>();
            }

            // Newest first, capped to 1..200 entries; for example, limit 0 returns a single event.
            List<SiteCheckEvent> newest = events.OrderByDescending(e => e.At).Take(ClipInt(limit, 1, 200)).ToList();
            return Task.FromResult(new JObject
            {
                ["ok"]     = true,
                ["count"]  = newest.Count,
                ["events"] = new JArray(newest.Select(e => (object)Projection(e)).ToArray()),
            });
        }

        static Task<JObject> GetUptimeSummary(string monitorId, bool includeTimeline)
        {
            IHeatmapService heatmap = Resolve<IHeatmapService>();
            // Unlike the other read tools, a missing heatmap service is reported as a failure
            // instead of an empty result.
            if (heatmap == null)
                return Task.FromResult(Fail("unavailable", "The heatmap is not available yet."));

            if (string.IsNullOrWhiteSpace(monitorId))
                return Task.FromResult(Ok(Summarise(null, null, heatmap.BuildAggregated(), includeTimeline)));

            if (!TryFindSite(monitorId, out var site, out JObject notFound))
                return Task.FromResult(notFound);
            return Task.FromResult(Ok(Summarise(site.Id, site.Name ?? site.Url, heatmap.BuildForSite(site), includeTimeline)));
        }

        static Task<JObject> CheckSiteNow(string siteId)
        {
            if (!TryFindSite(siteId, out var site, out JObject notFound))
                return Task.FromResult(notFound);

            // Not awaited: the check runs on its own and lands in the history as usual.
            _ = Resolve<ISitesService>().CheckNow(site.Id);
            return Task.FromResult(new JObject
            {
                ["ok"]      = true,
                ["queued"]  = true,
                ["site_id"] = site.Id,
                ["name"]    = site.Name ?? site.Url,
            });
        }

        static Task<JObject> AddSite(JToken args)
        {
            ISitesService sites = Resolve<ISitesService>();
            // Adding fails when the sites service is missing, since there is nowhere to store the
            // new site.
            if (sites == null)
                return Task.FromResult(Fail("unavailable", "The sites are not available yet."));

            string url = McpEnvelope.Str(args, "url");
            // The URL check's failure object is returned to the caller as it is.
            if (!IsMonitorLocationUrl(url, out JObject error))
                return Task.FromResult(error);
            if (!TryParseExpectedStatuses(McpEnvelope.Str(args, "expected_statuses"), out var statuses, out error))
                return Task.FromResult(error);

            // Interval and timeout default to 60 and 10 seconds when absent or unreadable, and are
            // used as given, with no clamping here.
            var site = new Site
            {
                Url                 = url.Trim(),
                Name                = McpEnvelope.Str(args, "name"),
                IntervalSeconds     = McpEnvelope.Int(args, "interval_seconds", 60),
                TimeoutSeconds      = McpEnvelope.Int(args, "timeout_seconds", 10),
                ExpectedStatusCodes = statuses ?? new List<int>(),
                Headers             = ParseHeaders(McpEnvelope.Str(args, "headers")) ?? new List<HttpHeader>(),
            };
            sites.Add(site);
            return Task.FromResult(new JObject { ["ok"] = true, ["site"] = Projection(site) });
        }

        /// <summary>Only the parameters given change; the others keep their values.</summary>
        static Task<JObject> UpdateSite(JToken args)
        {
            if (!TryFindSite(McpEnvelope.Str(args, "site_id"), out var site, out JObject error))
                return Task.FromResult(error);

            string url = McpEnvelope.Str(args, "url");
            // The URL is checked only when given, so an update can leave it untouched.
            if (url != null && !IsMonitorLocationUrl(url, out error))
                return Task.FromResult(error);
            // All checks run before any field is set, so a rejected update leaves the site exactly
            // as it was.
            if (!TryParseExpectedStatuses(McpEnvelope.Str(args, "expected_statuses"), out var statuses, out error))
                return Task.FromResult(error);

            if (url != null) site.Url = url.Trim();
            site.Name = McpEnvelope.Str(args, "name") ?? site.Name;
            // A missing value falls back to the current one before the clamp: interval 5 becomes
            // 15, and timeout 0 becomes 1.
            site.IntervalSeconds = Math.Max(15, McpEnvelope.Int(args, "interval_seconds", site.IntervalSeconds));
            site.TimeoutSeconds = Math.Max(1, McpEnvelope.Int(args, "timeout_seconds", site.TimeoutSeconds));
            if (statuses != null) site.ExpectedStatusCodes = statuses;
            // An empty headers string parses to an empty list and clears the headers; only an
            // absent one keeps them.
            site.Headers = ParseHeaders(McpEnvelope.Str(args, "headers")) ?? site.Headers;

            // Update is called even when no field actually changed.
            Resolve<ISitesService>().Update(site);
            return Task.FromResult(new JObject { ["ok"] = true, ["site"] = Projection(site) });
        }

        static Task<JObject> SetPaused(string siteId, bool paused)
        {
            if (!TryFindSite(siteId, out var site, out JObject notFound))
                return Task.FromResult(notFound);

            // TogglePause flips the state, so it is called only when the site is not already in
            // the wanted state. A second call with the same value changes nothing.
            if (site.IsPaused != paused)
                Resolve<ISitesService>().TogglePause(site.Id);
            return Task.FromResult(new JObject
            {
                ["ok"]      = true,
                ["paused"]  = paused,
                ["site_id"] = site.Id,
                ["name"]    = site.Name ?? site.Url,
            });
        }

        static Task<JObject> BridgeStatus()
        {
            // url is null while the HTTP server has no port.
            return Task.FromResult(new JObject
            {
                ["ok"]            = true,
                ["enabled"]       = CalvaLixMcpHost.Enabled,
                ["write_enabled"] = CalvaLixMcpHost.WriteEnabled,
                ["version"]       = CalvaLixMcpHost.AppVersion,
                ["url"]           = RalroRel.HttpServer.HttpServer.Port.HasValue ? RalroRel.HttpServer.HttpServer.Url : null,
                ["sites"]         = Resolve<ISitesService>()?.GetAll().Count ?? 0,
            });
        }

        /// <summary>The site with that id; otherwise the failure to return.</summary>
        static bool TryFindSite(string siteId, out Site site, out JObject notFound)
        {
            site = null;
            notFound = null;
            if (string.IsNullOrWhiteSpace(siteId))
            {
                notFound = Fail("invalid_params", "site_id is required.");
                return false;
            }

            // The id is trimmed and then compared exactly, with case mattering; a missing sites
            // service reads as not found.
            site = Resolve<ISitesService>()?.GetAll().FirstOrDefault(s => s.Id == siteId.Trim());
            if (site == null)
                notFound = Fail("not_found", $"No site with site_id '{siteId}'. Call list_sites for the ids.");
            return site != null;
        }

        static JObject Ok(JObject body)
        {
            // Overwrites any "ok" the body already had.
            body["ok"] = true;
            return body;
        }

        /// <summary>"Name: Value" pairs, one a line or separated by semicolons; null when none were given.</summary>
        static List<HttpHeader> ParseHeaders(string text)
        {
            // Null means "not given", so callers keep or default their headers; empty text instead
            // gives an empty list.
            if (text == null) return null;
            // Entries with no colon or a leading colon are dropped, and each is split at its first
            // colon; for example, "A: 1; B:2;junk" gives A=1 and B=2.
            return text.Split(new[] { '\n', '\r', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.IndexOf(':') > 0)
                .Select(line => new HttpHeader { Name = line.Substring(0, line.IndexOf(':')).Trim(), Value = line.Substring(line.IndexOf(':') + 1).Trim() })
                .ToList();
        }
    }
}
