/*
 * Debug page whose two commands fill the app with sample data: one adds three fixed sites through
 * SitesService, the other writes a day of heartbeats and scripted outages for the sites that
 * already exist. The services are assigned through properties, and each command returns silently
 * when one it needs is null. The demo history is fed to StatsService as status-change records
 * built from copies of each site, so it arrives the same way live checks would.
 */
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using CalvaLix.Common.Services.Storage;
using CalvaLix.Models;
using CalvaLix.Models.Sites;
using CalvaLix.Services.Monitoring;
using CalvaLix.Services.Stats;
using CalvaLix.Views.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalvaLix.ViewModels.Settings
{
    public class DebugSettingsVm : DialogViewModel<DebugSettingsDlg>
    {
        private ISitesService _sitesService;
        private IStatsService _statsService;
        private IStorageService _storageService;

        public DebugSettingsVm()
        {
        }

        public ISitesService SitesService
        {
            get => _sitesService;
            set => _sitesService = value;
        }

        public IStatsService StatsService
        {
            get => _statsService;
            set => _statsService = value;
        }

        public IStorageService StorageService
        {
            get => _storageService;
            set => _storageService = value;
        }

        public override string Title => "Debug";

        public override object Icon => FlatIcon.Get("Debug");

        public System.Windows.Input.ICommand PopulateDummySitesCommand => new DelegateCommand(OnPopulateDummySites);

        public System.Windows.Input.ICommand SeedDemoHistoryCommand => new DelegateCommand(OnSeedDemoHistory);

        private void OnPopulateDummySites()
        {
            if (SitesService == null)
                return;

            foreach (Site site in BuildDummySites())
                SitesService.Add(site);
        }

        private static IEnumerable<Site> BuildDummySites()
        {
            // Fixed samples with GET and HEAD methods and 5 or 30 second intervals.
            yield return new Site { Name = "Sample Site 1", Url = "https://example.com", Method = "GET", IntervalSeconds = 5 };
            yield return new Site { Name = "Sample Site 2", Url = "https://www.wikipedia.org", Method = "HEAD", IntervalSeconds = 30 };
            yield return new Site { Name = "Sample Site 3", Url = "https://invalid.invalid.test", Method = "GET", IntervalSeconds = 5 };
        }

        // Seeds the last 24 hours of app heartbeats plus a few scripted downtime incidents per site
        // through the regular statistics recording path.
        private void OnSeedDemoHistory()
        {
            // Needs all three services and at least one site; otherwise nothing is written.
            if (SitesService == null || StatsService == null || StorageService == null)
                return;

            IReadOnlyList<Site> sites = SitesService.GetAll();
            if (sites.Count == 0)
                return;

            DateTime windowEnd = DateTime.UtcNow;
            DateTime windowStart = windowEnd.AddHours(-24);

            IDatabaseCollection<AppHeartbeat> heartbeats = StorageService.GetDatabase(DatabaseKeys.AppHealth).GetCollection<AppHeartbeat>(CollectionKeys.Heartbeats);
            // Steps of 5 minutes from the window start up to but not including the end give 24 ×
            // 60 / 5 = 288 heartbeats.
            for (DateTime t = windowStart; t < windowEnd; t = t.AddMinutes(5))
                heartbeats.Insert(new AppHeartbeat { AtUtc = t });

            (int StartHoursAgo, double Minutes, int Weight, int Code)[] outages =
            {
                (2, 18.0, 35, 503),
                (5, 9.5, 12, 502),
                (7, 3.2, 50, 500),
            };

            for (int index = 0; index < sites.Count; index++)
            {
                Site site = sites[index];

                // Sites added inside the window are back-dated so their history is not earlier
                // than their creation; with three sites the offsets are 8, 7 and 6 minutes before
                // the window start.
                if (site.DateAdded > windowStart)
                {
                    site.DateAdded = windowStart.AddMinutes(-5 - (sites.Count - index));
                    SitesService.Update(site);
                }

                // Every site starts the window online with a 200, moving from Unknown.
                RecordDemoUpdate(site, SiteStatus.Unknown, SiteStatus.Online, windowStart, 200, DemoResponseTimeMs(index, 0));

                // Keeps only outages that start within the 24-hour window; all three listed do.
                foreach (var outage in outages.Where(o => o.StartHoursAgo < 24))
                {
                    // For the outage two hours ago lasting 18 minutes, the site goes offline with
                    // 503 at now minus 2 h and comes back at now minus 1 h 42 min.
                    DateTime startsAt = windowEnd.AddHours(-outage.StartHoursAgo);
                    DateTime endsAt = startsAt.AddMinutes(outage.Minutes);
                    // The offline record carries the error code and no response time.
                    RecordDemoUpdate(site, SiteStatus.Online, SiteStatus.Offline, startsAt, outage.Code, null);
                    RecordDemoUpdate(site, SiteStatus.Offline, SiteStatus.Online, endsAt, 200, DemoResponseTimeMs(index, 1));
                }
            }
        }

        /// <summary>
        /// Gives a stable per-site value from 80 to 399 ms; site 0 with seed 0 gives 80, site 1
        /// with seed 1 gives 80 + (37 + 19) % 320 = 136.
        /// </summary>
        private static int DemoResponseTimeMs(int siteIndex, int seed) => 80 + ((siteIndex * 37) + (seed * 19)) % 320;

        private void RecordDemoUpdate(Site site, SiteStatus from, SiteStatus to, DateTime atUtc, int? statusCode, int? responseTimeMs)
        {
            // Builds a copy with the new status fields rather than changing the stored site, and
            // passes the old status with it as the transition's starting point.
            var updated = new Site
            {
                Id = site.Id,
                Name = site.Name,
                Url = site.Url,
                Method = site.Method,
                IntervalSeconds = site.IntervalSeconds,
                LastStatus = to,
                LastStatusCode = statusCode,
                LastResponseTimeMs = responseTimeMs,
                LastCheckedAt = atUtc
            };
            StatsService.Record(new CalvaLix.Requests.Notifications.Sites.SiteStatusUpdated(updated, from));
        }
    }
}
