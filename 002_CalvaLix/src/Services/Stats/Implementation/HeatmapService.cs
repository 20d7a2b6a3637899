using System;
using System.Collections.Generic;
using System.Linq;
using CalvaLix.Models.Sites;
using CalvaLix.Services.Monitoring;

namespace CalvaLix.Services.Stats.Implementation
{
    /// <inheritdoc />
    public class HeatmapService : IHeatmapService
    {
        private readonly IStatsService _stats;
        private readonly ISitesService _sites;
        private readonly IHeartbeatService _heartbeats;
        public HeatmapService(IStatsService stats, ISitesService sites, IHeartbeatService heartbeats)
        {
            _stats = stats;
            _sites = sites;
            _heartbeats = heartbeats;
        }

        /// <summary>
        /// Changing this changes BucketCount too: 1440 minutes a day divided by 60 gives 24
        /// buckets.
        /// </summary>
        public int BucketMinutes => 60;
        public int BucketCount => 1440 / BucketMinutes;

        /// <summary>
        /// Merges every site's buckets into one row; a bucket is NotTracking only when no site
        /// tracked it.
        /// </summary>
        public IReadOnlyList<HeatmapBucket> BuildAggregated()
        {
            var sites = _sites.GetAll();
            var buckets = EmptyBuckets();
            // With no sites there is nothing to average, so every hour reads as not tracked rather
            // than online.
            if (sites.Count == 0) return MarkAllNotTracking(buckets);

            var perSite = sites.Select(s => new { Site = s, Buckets = BuildForSite(s) }).ToList();

            for (int i = 0; i < buckets.Count; i++)
            {
                // Each site's list comes from EmptyBuckets with the same count, so index i is the
                // same hour for every site.
                var states = perSite.Select(s => s.Buckets[i]).ToList();

                int tracked = states.Count(b => b.State != HeatmapState.NotTracking);
                if (tracked == 0)
                {
                    buckets[i].State = HeatmapState.NotTracking;
                    continue;
                }

                int offlineSites = states.Count(b => b.State == HeatmapState.Offline);
                buckets[i].OfflineSiteCount = offlineSites;
                buckets[i].SampleCount = states.Sum(b => b.SampleCount);
                // Max, not sum: two sites down for the same 20 minutes report 1200 seconds, not
                // 2400, so the figure never exceeds the hour.
                buckets[i].OfflineSeconds = states.Max(b => b.OfflineSeconds);
                buckets[i].TrackedSeconds = states.Max(b => b.TrackedSeconds);

                if (offlineSites == 0)
                {
                    buckets[i].State = HeatmapState.Online;
                }
                else
                {
                    // Blame the site that accounts for the most offline time.
                    var worst = states.Where(b => b.State == HeatmapState.Offline)
                                      .OrderByDescending(b => b.OfflineSeconds)
                                      .First();
                    // Only Offline sites reach here, so an hour where sites are merely Degraded
                    // still reads as Online in the merged row.
                    buckets[i].State = worst.State;

                    // Matches by reference, so the bucket found is the very object chosen above
                    // and the index lines up with perSite.
                    int idx = states.FindIndex(b => b == worst);
                    if (idx >= 0) buckets[i].DominantSiteName = perSite[idx].Site.Name ?? perSite[idx].Site.Url;
                }
            }
            return buckets;
        }

        /// <summary>
        /// A null site gets a full row of NotTracking buckets, never an empty list.
        /// </summary>
        public IReadOnlyList<HeatmapBucket> BuildForSite(Site site)
        {
            var buckets = EmptyBuckets();
            if (site == null) return MarkAllNotTracking(buckets);

            var now = DateTime.UtcNow;
            // No hour we have no evidence of existing can be counted as downtime.
            var siteExistsFrom = ToUtc(site.DateAdded);
            // A paused site with no pause or check time is treated as tracked up to now.
            DateTime? trackedUntil = site.IsPaused
                ? ToUtc(site.PausedAtUtc ?? site.LastCheckedAt ?? now)
                : (DateTime?)null;

            // Reads 30 days before the first bucket so the status carried into the first hour is
            // known even if the last change was long ago.
            var transitions = _stats.GetForSite(site.Id, buckets[0].StartUtc.AddDays(-30), now.AddSeconds(1))
                                    .OrderBy(e => e.At)
                                    .ToList();

            // Without a heartbeat log we cannot tell "did not collect" from "the app was not running".
            long[] beats = _heartbeats.GetRange(buckets[0].StartUtc, buckets[buckets.Count - 1].EndUtc)
                                      .Select(b => b.AtUtc.Ticks)
                                      .ToArray();
            Array.Sort(beats);

            // Fallback for buckets that have no transition at or before their start.
            SiteStatus? stateBefore = StateAt(transitions, buckets[0].StartUtc);

            for (int i = 0; i < buckets.Count; i++)
            {
                var bucket = buckets[i];

                // So a site added at 03:05 does not leave a pile of grey columns before 03:05 reading
                // as "we were supposed to have data and didn't". Entirely before the add: report nothing.
                if (siteExistsFrom >= bucket.EndUtc) { bucket.State = HeatmapState.NotTracking; continue; }
                // Entirely in the future.
                if (bucket.StartUtc >= now) { bucket.State = HeatmapState.NotTracking; continue; }
                // Paused hours are a deliberate gap, not downtime.
                if (trackedUntil.HasValue && bucket.StartUtc >= trackedUntil.Value) { bucket.State = HeatmapState.NotTracking; continue; }
                // The whole hour may have fallen inside an app shutdown. Outside every recorded window
                // there was no evidence at all, on either side — neither plainly offline nor "fine".
                if (!HasHeartbeat(beats, bucket.StartUtc, bucket.EndUtc) && bucket.EndUtc <= now) { bucket.State = HeatmapState.NotTracking; continue; }

                // The current hour is clipped to now, so its offline share is measured against
                // elapsed time, not the full hour.
                var windowEnd = bucket.EndUtc > now ? now : bucket.EndUtc;
                if (trackedUntil.HasValue && trackedUntil.Value < windowEnd) windowEnd = trackedUntil.Value;

                // Time before the site was added is not counted.
                var windowStart = siteExistsFrom > bucket.StartUtc ? siteExistsFrom : bucket.StartUtc;
                // Keeps the window non-negative when the site was added after the clipped end.
                if (windowStart > windowEnd) windowStart = windowEnd;

                var inBucket = transitions.Where(e => e.At >= windowStart && e.At < windowEnd).OrderBy(e => e.At).ToList();

                // Uses windowStart, so a change between the start of the hour and the add time
                // sets the opening state.
                var carried = StateAt(transitions, windowStart);
                var state = carried.HasValue ? carried : stateBefore;
                int offline = OfflineSeconds(state, inBucket, windowStart, windowEnd);
                // At least one second, so a zero-length window cannot make the 50% threshold below
                // divide into nothing.
                int tracked = Math.Max(1, (int)(windowEnd - windowStart).TotalSeconds);

                bucket.SampleCount = inBucket.Count;
                bucket.OfflineSeconds = offline;
                bucket.TrackedSeconds = tracked;

                if (offline <= 0)
                {
                    // A site added within this hour with nothing recorded yet has no status to show.
                    bucket.State = (state == null && inBucket.Count == 0 && siteExistsFrom >= bucket.StartUtc)
                        ? HeatmapState.NotTracking : HeatmapState.Online;
                    // No measured time at all: a column width is not a measurement.
                    if (bucket.State == HeatmapState.NotTracking) bucket.TrackedSeconds = 0;
                }
                else if (offline >= tracked * 0.5)
                    bucket.State = HeatmapState.Offline;
                else
                    bucket.State = HeatmapState.Degraded;
            }
            return buckets;
        }

        private List<HeatmapBucket> EmptyBuckets()
        {
            var now = DateTime.UtcNow;
            // Truncates to the hour, so the last bucket is the current, partly elapsed hour and
            // the row spans 24 whole hours back from it.
            var start = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
            var list = new List<HeatmapBucket>(BucketCount);
            // Counts down so the list runs oldest first; index 0 is 23 hours before the current
            // hour.
            for (int i = BucketCount - 1; i >= 0; i--)
            {
                var b = start.AddMinutes(-i * BucketMinutes);
                list.Add(new HeatmapBucket { StartUtc = b, EndUtc = b.AddMinutes(BucketMinutes) });
            }
            return list;
        }

        private static List<HeatmapBucket> MarkAllNotTracking(List<HeatmapBucket> buckets)
        {
            foreach (var b in buckets) b.State = HeatmapState.NotTracking;
            return buckets;
        }

        /// <summary>Last recorded status at or before a moment; null when no transition precedes it.</summary>
        private static SiteStatus? StateAt(List<SiteCheckEvent> transitions, DateTime at)
        {
            return transitions.LastOrDefault(e => e.At <= at)?.NewStatus;
        }

        /// <summary>Seconds the site spent offline inside [start;end) given the status at its start.</summary>
        private static int OfflineSeconds(SiteStatus? stateBefore, List<SiteCheckEvent> inWindow, DateTime start, DateTime end)
        {
            int offline = 0;
            var cursor = start;
            // With no known prior status the default enum value is used, so unknown time is not
            // counted as offline unless that default is Offline.
            var state = stateBefore.GetValueOrDefault();

            foreach (var e in inWindow)
            {
                var at = ToUtc(e.At);
                if (state == SiteStatus.Offline)
                    offline += Math.Max(0, (int)(at - cursor).TotalSeconds);
                state = e.NewStatus;
                cursor = at;
            }

            if (state == SiteStatus.Offline)
                offline += Math.Max(0, (int)(end - cursor).TotalSeconds);

            return offline;
        }

        private static DateTime ToUtc(DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Utc: return value;
                case DateTimeKind.Local: return value.ToUniversalTime();
                // Unspecified kinds are taken as already UTC, not converted from local time.
                default: return DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }

        // Sorted ascending, so membership is a binary search instead of scanning every beat per bucket.
        private static bool HasHeartbeat(long[] ticks, DateTime start, DateTime end)
        {
            if (ticks.Length == 0) return false;
            long from = start.Ticks, to = end.Ticks;
            int i = Array.BinarySearch(ticks, from);
            // A negative result is the complement of the first beat after start; the beat found
            // must also fall before end.
            if (i < 0) i = ~i;
            return i < ticks.Length && ticks[i] < to;
        }
    }
}
