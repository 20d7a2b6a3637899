/*
 * Stores site status transitions in the "stats" database and serves them back filtered by time.
 * Record keeps only messages flagged as transitions and swallows insert failures. Every query
 * loads the whole collection through FindAll, then filters and sorts in memory. Time bounds are
 * normalised to UTC, and both ends of a range are inclusive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalvaLix.Common.Services.Storage;
using CalvaLix.Models.Sites;
using CalvaLix.Requests.Notifications.Sites;

namespace CalvaLix.Services.Stats.Implementation
{
    /// <inheritdoc />
    public class StatsService : IStatsService
    {
        /// <summary>
        /// Each row holds both the previous and the new status, so a reader can replay a site's
        /// state over time.
        /// </summary>
        private readonly IDatabaseCollection<SiteCheckEvent> _events;

        public StatsService(IStorageService storageService)
        {
            // The collection handle is opened once here and reused by every call.
            _events = storageService.GetDatabase("stats").GetCollection<SiteCheckEvent>("site_check_events");
        }

        public void Record(SiteStatusUpdated message)
        {
            // Only genuine status changes are worth keeping: a site checked every 30 seconds would
            // otherwise take ~20 000 rows a week while telling us nothing that the previous row did not.
            if (message == null || !message.IsTransition) return;

            try
            {
                // At is stored in UTC so that it compares directly with the UTC bounds built in
                // Filter.
                _events.Insert(new SiteCheckEvent
                {
                    SiteId = message.SiteId,
                    SiteName = message.SiteName,
                    Url = message.Url,
                    At = message.CheckedAt.ToUniversalTime(),
                    PreviousStatus = message.PreviousStatus,
                    NewStatus = message.NewStatus,
                    StatusCode = message.StatusCode,
                    ResponseTimeMs = message.ResponseTimeMs,
                    Error = message.Error
                });
            }
            catch (Exception)
            {
                // A failed write must never be able to interrupt monitoring itself.
            }
        }

        public IReadOnlyList<SiteCheckEvent> GetAll(DateTime from, DateTime to)
        {
            // Returns events for all sites, oldest first.
            return Filter(_events.FindAll(), from, to);
        }

        public IReadOnlyList<SiteCheckEvent> GetForSite(string siteId, DateTime from, DateTime to)
        {
            // An empty or null id gives a new empty list, never null, so callers can enumerate the
            // result without a check.
            if (string.IsNullOrEmpty(siteId)) return new List<SiteCheckEvent>();
            return Filter(_events.FindAll().Where(e => e.SiteId == siteId), from, to);
        }

        public SiteCheckEvent GetLast(string siteId)
        {
            // Returns null for an empty id or when the site has no events.
            if (string.IsNullOrEmpty(siteId)) return null;
            return _events.FindAll()
                          .Where(e => e.SiteId == siteId)
                          .OrderByDescending(e => e.At)
                          .FirstOrDefault();
        }

        public void Clear()
        {
            // ToList takes a snapshot first, so deleting does not change the sequence being
            // enumerated; a row whose delete throws stays in place.
            foreach (var e in _events.FindAll().ToList())
            {
                try { _events.Delete(e.Id); } catch { }
            }
        }

        private static IReadOnlyList<SiteCheckEvent> Filter(IEnumerable<SiteCheckEvent> source, DateTime from, DateTime to)
        {
            // Unspecified bounds are labelled UTC without shifting, while Local bounds are
            // converted; for example, 12:00 Local at UTC+2 becomes 10:00 UTC.
            var f = ToUtc(from);
            var t = ToUtc(to);
            // Both ends are inclusive, so an event exactly at `to` is returned.
            return source.Where(e => e.At >= f && e.At <= t).OrderBy(e => e.At).ToList();
        }

        private static DateTime ToUtc(DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Utc: return value;
                case DateTimeKind.Local: return value.ToUniversalTime();
                default: return DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
    }
}
