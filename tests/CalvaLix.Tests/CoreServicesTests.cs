/*
 * Covers the monitoring, settings, heatmap and localization services, and each test class builds
 * its own temporary app storage and disposes it afterwards. The monitoring tests run a local HTTP
 * responder whose path chooses the answer. They collect every pushed status change under a lock
 * and read it back per site. The heatmap test writes sites, heartbeats and status changes straight
 * into storage before building buckets. The language test sets the process-wide Loc and NeatLoc
 * providers, and puts NeatLoc back to null when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services.Implementation;
using CalvaLix.Common.Services.Settings.Implementation;
using CalvaLix.Common.Services.Storage;
using CalvaLix.Models;
using CalvaLix.Models.Settings;
using CalvaLix.Models.Sites;
using CalvaLix.Requests.Notifications.Sites;
using CalvaLix.Services.Monitoring.Implementation;
using CalvaLix.Services.Stats;
using CalvaLix.Services.Stats.Implementation;
using NeatView.Misc;
using Xunit;

namespace CalvaLix.Tests
{
    public class MonitoringTests : IDisposable
    {
        private readonly TempApp _app = new TempApp();
        private readonly TriggerService _triggers = new TriggerService();
        private readonly List<SiteStatusUpdated> _pushed = new List<SiteStatusUpdated>();
        /// <summary>
        /// Read by the responder on each request, so changing it in the middle of a test flips what
        /// /flip answers from that request on.
        /// </summary>
        private int _flipStatus = 200;
        /// <summary>
        /// Counts every request that reaches the responder. It is incremented with Interlocked
        /// because the responder runs on server threads, and the paused-site test reads it to show
        /// no check was made.
        /// </summary>
        private int _requests;
        private readonly LocalHttp _http;

        public MonitoringTests()
        {
            _http = new LocalHttp(context =>
            {
                Interlocked.Increment(ref _requests);
                // Three seconds is longer than the 1-second timeout that the slow site uses, so
                // that check has to end as a timeout rather than with a status code.
                if (context.Request.Url.AbsolutePath == "/slow") Thread.Sleep(3000);
                // Any path other than /flip, including /down and /slow, answers 503.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/flip" ? _flipStatus : 503;
            });
            // Pushes can come from monitoring threads, so the list is changed only under its own
            // lock, the same lock Pushed reads with.
            _triggers.Subscribe<SiteStatusUpdated>(this, m => { lock (_pushed) _pushed.Add(m); });
        }

        public void Dispose()
        {
            _http.Dispose();
            _app.Dispose();
        }

        private List<SiteStatusUpdated> Pushed(Site site)
        {
            // Filters to one site because a single test can add several sites to the same
            // monitoring service.
            lock (_pushed) return _pushed.Where(p => p.SiteId == site.Id).ToList();
        }

        [Fact]
        public void StatusChangesArePushedAndRecorded()
        {
            var stats = new StatsService(_app.Storage);
            // The recorder writes status changes from the triggers into stats, and KeepAlive at
            // the end keeps it reachable until the last assertion.
            var recorder = new StatsRecorder(_triggers, stats);
            using var monitoring = new MonitoringService(_app.Storage, _triggers);

            // Adding a site starts a first check by itself. /flip answers 200, so exactly one
            // Online push is awaited.
            var site = monitoring.Add(new Site { Name = "flip", Url = _http.Url + "flip" });
            Assert.True(TempApp.WaitUntil(() => Pushed(site).Count == 1));
            Assert.Equal(SiteStatus.Online, site.LastStatus);

            // This second check still gets 200, so it must push nothing. That is why the pushed
            // list ends up as only Online,Offline.
            monitoring.CheckNow(site.Id).Wait();
            _flipStatus = 503;
            monitoring.CheckNow(site.Id).Wait();

            var pushed = Pushed(site);
            Assert.Equal("Online,Offline", string.Join(",", pushed.Select(p => p.NewStatus)));
            Assert.Equal(503, site.LastStatusCode);
            var recorded = stats.GetForSite(site.Id, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1));
            // Two changes were recorded, Unknown→Online and then Online→Offline. The repeated
            // Online check left no entry.
            Assert.Equal("Unknown,Online", string.Join(",", recorded.Select(e => e.PreviousStatus)));
            Assert.Equal(SiteStatus.Offline, stats.GetLast(site.Id).NewStatus);
            GC.KeepAlive(recorder);
        }

        [Fact]
        public void ExpectedCodesAndTimeoutDecideTheStatus()
        {
            using var monitoring = new MonitoringService(_app.Storage, _triggers);

            // Listing 503 as expected makes the 503 from /down count as Online.
            var expected = monitoring.Add(new Site { Url = _http.Url + "down", ExpectedStatusCodes = new List<int> { 503 } });
            // The 1-second timeout runs out against the 3-second sleep, which gives Offline with
            // LastError "Timeout".
            var slow = monitoring.Add(new Site { Url = _http.Url + "slow", TimeoutSeconds = 1 });
            // A POST with a JSON body and a charset in its content type goes to /flip, which still
            // answers 200, so the site is Online.
            var json = monitoring.Add(new Site { Url = _http.Url + "flip", Method = "POST", Body = "{}", BodyContentType = "application/json; charset=utf-8" });

            Assert.True(TempApp.WaitUntil(() => Pushed(expected).Count == 1 && Pushed(slow).Count == 1 && Pushed(json).Count == 1));
            Assert.Equal(SiteStatus.Online, expected.LastStatus);
            Assert.Equal(SiteStatus.Online, json.LastStatus);
            Assert.Equal(SiteStatus.Offline, slow.LastStatus);
            Assert.Equal("Timeout", slow.LastError);
        }

        [Fact]
        public void PausedSiteIsNotChecked()
        {
            // The paused site goes into storage before the service exists, so the service has to
            // pick it up from storage when it is constructed.
            _app.Storage.GetDatabase(CalvaLix.Constants.DatabaseName).GetCollection<Site>(CalvaLix.Constants.SitesCollectionName)
                .Insert(new Site { Url = _http.Url + "flip", IsPaused = true });

            using var monitoring = new MonitoringService(_app.Storage, _triggers);
            // Waits 2.5 seconds so that a check would have had time to start, which lets the zero
            // request count and the null LastCheckedAt mean something.
            Thread.Sleep(2500);

            Assert.Single(monitoring.GetAll());
            Assert.Equal(0, _requests);
            Assert.Null(monitoring.GetAll()[0].LastCheckedAt);
        }

        [Fact]
        public void EditKeepsTheIntervalAndTimeoutFloors()
        {
            using var monitoring = new MonitoringService(_app.Storage, _triggers);
            var site = monitoring.Add(new Site { Url = _http.Url + "flip" });

            // The update asks for a 1-second interval and a 0-second timeout. The stored values
            // come back as 15 and 1, so updates are clamped to those floors.
            monitoring.Update(new Site { Id = site.Id, Url = site.Url, IntervalSeconds = 1, TimeoutSeconds = 0 });

            Assert.Equal(15, monitoring.GetAll().Single().IntervalSeconds);
            Assert.Equal(1, monitoring.GetAll().Single().TimeoutSeconds);
        }
    }

    public class SettingsTests : IDisposable
    {
        private readonly TempApp _app = new TempApp();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void SettingsSurviveANewServiceAndResetGivesDefaults()
        {
            // The URL is set only on the object returned by the first service, with no save call.
            // A second service still reads it, so changes to settings objects are persisted.
            new SettingsService(_app.Storage).GetSettings<SettingsWebhookNotifications>().Url = "http://127.0.0.1/hook";

            var again = new SettingsService(_app.Storage);
            Assert.Equal("http://127.0.0.1/hook", again.GetSettings<SettingsWebhookNotifications>().Url);

            // After the reset the URL is null both through this service and through a brand-new
            // one, so the reset also reaches storage.
            again.ResetSettings();
            Assert.Null(again.GetSettings<SettingsWebhookNotifications>().Url);
            Assert.Null(new SettingsService(_app.Storage).GetSettings<SettingsWebhookNotifications>().Url);
        }
    }

    public class HeatmapTests : IDisposable
    {
        private readonly TempApp _app = new TempApp();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void BucketsFollowHeartbeatsAndStatusChanges()
        {
            var now = DateTime.UtcNow;
            // The start of the current UTC hour is the anchor for every offset below.
            var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
            var flaky = new Site { Name = "flaky", Url = "http://127.0.0.1:1/", DateAdded = hour.AddHours(-10) };
            var steady = new Site { Name = "steady", Url = "http://127.0.0.1:1/", DateAdded = hour.AddHours(-10) };
            _app.Storage.GetDatabase(CalvaLix.Constants.DatabaseName).GetCollection<Site>(CalvaLix.Constants.SitesCollectionName)
                .Insert(new[] { flaky, steady });

            var beats = _app.Storage.GetDatabase(DatabaseKeys.AppHealth).GetCollection<AppHeartbeat>(CollectionKeys.Heartbeats);
            // Heartbeats every 10 minutes from five hours before that hour up to now mark the only
            // span in which the app was running.
            for (var at = hour.AddHours(-5); at <= now; at = at.AddMinutes(10))
                beats.Insert(new AppHeartbeat { AtUtc = at });

            var stats = new StatsService(_app.Storage);
            // Sets the site's status and check time before recording, so the recorded change
            // carries that time. The bucket checks below depend on that.
            void Change(Site site, int minutesFromHour, SiteStatus from, SiteStatus to)
            {
                site.LastStatus = to;
                site.LastCheckedAt = hour.AddMinutes(minutesFromHour);
                stats.Record(new SiteStatusUpdated(site, from));
            }
            // Both sites turn Online six hours back, which is before the first heartbeat.
            Change(flaky, -360, SiteStatus.Unknown, SiteStatus.Online);
            Change(steady, -360, SiteStatus.Unknown, SiteStatus.Online);
            // flaky is Offline for 10 minutes, from -180 to -170, and then for a whole hour, from
            // -120 to -60.
            Change(flaky, -180, SiteStatus.Online, SiteStatus.Offline);
            Change(flaky, -170, SiteStatus.Offline, SiteStatus.Online);
            Change(flaky, -120, SiteStatus.Online, SiteStatus.Offline);
            Change(flaky, -60, SiteStatus.Offline, SiteStatus.Online);

            // A separate TriggerService keeps any pushes from this monitoring service away from
            // the stats built above.
            using var monitoring = new MonitoringService(_app.Storage, new TriggerService());
            var heatmap = new HeatmapService(stats, monitoring, new HeartbeatService(_app.Storage));

            var site = heatmap.BuildForSite(monitoring.GetAll().Single(s => s.Id == flaky.Id));
            Assert.Equal(24, site.Count);
            // The first 18 of the 24 hourly buckets have no heartbeats, so they are NotTracking
            // even though the site was Online from -360.
            Assert.All(site.Take(18), b => Assert.Equal(HeatmapState.NotTracking, b.State));
            // Buckets 18 to 23 cover hour-5h through the current hour. Bucket 20 holds the
            // 10-minute outage and is Degraded, and bucket 21 is fully offline.
            Assert.Equal("Online,Online,Degraded,Offline,Online,Online", string.Join(",", site.Skip(18).Select(b => b.State)));
            // The outage from -180 to -170 gives 10 × 60 = 600 offline seconds in bucket 20.
            Assert.Equal(600, site[20].OfflineSeconds);

            var all = heatmap.BuildAggregated();
            Assert.Equal(HeatmapState.NotTracking, all[15].State);
            // Bucket 20 is Online in the aggregate, because steady was online and flaky was only
            // briefly down.
            Assert.Equal(HeatmapState.Online, all[20].State);
            Assert.Equal(HeatmapState.Offline, all[21].State);
            Assert.Equal("flaky", all[21].DominantSiteName);
        }
    }

    public class LanguageTests
    {
        [Fact]
        public void ShippedEnglishLoadsAndMissingKeysFallBack()
        {
            var service = new LocalizationService();
            // Sets the process-wide localization provider that Loc.Get reads.
            Loc.Set(service);

            Assert.Equal("Dashboard", Loc.Get("Dashboard_Title"));
            // The second argument is formatted into the text, which gives "Remove Example?".
            Assert.Equal("Remove Example?", Loc.Get("Dashboard_RemoveSite_Confirm", "Example"));
            // A key that is not found comes back as the key itself in square brackets.
            Assert.Equal("[No.Such.Key]", Loc.Get("No.Such.Key"));
            // NeatView gets null for a key it must default itself.
            var bridge = new NeatViewLocBridge(service);
            Assert.Null(bridge["NeatView.Common.OK"]);
            Assert.Equal("Dashboard", bridge["Dashboard_Title"]);
            // Bindings read NeatLoc.Current, which gives NeatView's English default for that null.
            NeatLoc.Set(bridge);
            // The finally clears the process-wide NeatLoc provider so that other tests see no
            // bridge.
            try { Assert.Equal("OK", NeatLoc.Current["NeatView.Common.OK"]); }
            finally { NeatLoc.Set(null); }
        }
    }
}
