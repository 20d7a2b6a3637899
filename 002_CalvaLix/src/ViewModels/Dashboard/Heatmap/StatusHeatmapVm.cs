using GalaSoft.MvvmLight;
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CalvaLix.Common.Localization;
using CalvaLix.Models.Sites;
using CalvaLix.Services.Monitoring;
using CalvaLix.Services.Stats;
using CalvaLix.Views.Dashboard.Heatmap;

namespace CalvaLix.ViewModels.Dashboard.Heatmap
{
    /// <summary>
    /// <para>
    ///   One row in the heatmap grid: either a single site (<see cref="IsAggregate"/> =
    ///   false) or the roll-up across all sites (<see cref="IsAggregate"/> = true).
    /// </para>
    /// </summary>
    public class HeatmapRowVm
    {
        /// <summary>
        /// Immutable row; the grid rebuilds rows rather than mutating them.
        /// </summary>
        private readonly string _label;
        private readonly string _sublabel;
        private readonly IReadOnlyList<HeatmapCellVm> _cells;
        private readonly bool _isAggregate;

        public HeatmapRowVm(string label, string sublabel, IReadOnlyList<HeatmapCellVm> cells, bool isAggregate)
        {
            _label = label;
            _sublabel = sublabel;
            _cells = cells;
            _isAggregate = isAggregate;
        }

        public string Label => _label;

        /// <summary>Optional second line under <see cref="Label"/> — the site's URL, or an
        /// explanatory line on the aggregate row. Null when there's nothing to show.</summary>
        public string Sublabel => _sublabel;

        public IReadOnlyList<HeatmapCellVm> Cells => _cells;

        public bool IsAggregate => _isAggregate;
    }

    /// <summary>
    /// One label in the heatmap's top time axis — either a real hour timestamp
    /// or an empty string for the hours in between, so the axis never shows
    /// 24 crowded numbers at once.
    /// </summary>
    public class HourLabelVm
    {
        private readonly string _text;

        public HourLabelVm(string text)
        {
            _text = text;
        }

        public string Text => _text;
    }

    /// <summary>
    /// <para>
    ///   FEAT-06: a heatmap of site status, either one row per site or one row for all
    ///   sites together (<see cref="IHeatmapService"/>).
    /// </para>
    /// <para>
    ///   Toggled by <see cref="IsPerSiteMode"/>; listens to <see cref="ISitesService.SiteAdded"/>,
    ///   <see cref="ISitesService.SiteRemoved"/> and <see cref="ISitesService.SiteUpdated"/> so the
    ///   heatmap stays live as sites come and go, and refreshes once a minute.
    /// </para>
    /// </summary>
    public class StatusHeatmapVm : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Heatmap section; it refreshes every 60 seconds, rebuilding the hour axis and every row
        /// each time.
        /// </summary>
        private readonly IHeatmapService _heatmap;
        private readonly ISitesService _sites;
        private readonly DispatcherTimer _refreshTimer;

        public StatusHeatmapVm(IHeatmapService heatmap, ISitesService sites)
        {
            _heatmap = heatmap;
            _sites = sites;
            Rows = new ObservableCollection<HeatmapRowVm>();
            HourLabels = new ObservableCollection<HourLabelVm>();

            BuildHourLabels();
            // Rows are built before subscribing, so the first render does not wait for a site
            // event or timer tick.
            RefreshView();

            _sites.SiteAdded += OnSitesChanged;
            _sites.SiteRemoved += OnSitesChanged;
            _sites.SiteUpdated += OnSitesChanged;

            _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(60) };
            _refreshTimer.Tick += OnRefreshTimerTick;
            _refreshTimer.Start();
        }

        /// <summary>
        /// Dispose must run on the owner's close; the subscriptions and the running timer otherwise
        /// keep this instance alive.
        /// </summary>
        public void Dispose()
        {
            _refreshTimer?.Stop();
            _sites.SiteAdded -= OnSitesChanged;
            _sites.SiteRemoved -= OnSitesChanged;
            _sites.SiteUpdated -= OnSitesChanged;
        }

        /// <summary>The rows to render: one per site (when <see cref="IsPerSiteMode"/>), or a
        /// single roll-up row. Rebuilt from scratch whenever this changes.</summary>
        public ObservableCollection<HeatmapRowVm> Rows { get; }

        /// <summary>The heatmap's top axis: one label per hour bucket (see
        /// <see cref="BuildHourLabels"/>), oldest first.</summary>
        public ObservableCollection<HourLabelVm> HourLabels { get; }

        // FEAT-06: per-site rows vs. one all-sites roll-up row. Per-site is the default.
        private bool _isPerSiteMode = true;

        public bool IsPerSiteMode
        {
            get => _isPerSiteMode;
            set
            {
                // Assigning the current value does nothing, so the radio buttons bound to both
                // properties cannot cause duplicate rebuilds.
                if (_isPerSiteMode == value) return;
                _isPerSiteMode = value;
                RaisePropertyChanged(nameof(IsPerSiteMode));
                RaisePropertyChanged(nameof(IsAggregateMode));
                RefreshView();
            }
        }

        /// <summary>The inverse of <see cref="IsPerSiteMode"/> — WPF <see cref="System.Windows.Controls.RadioButton"/>s
        /// bind to this and <see cref="IsPerSiteMode"/> directly instead of wiring up a converter.</summary>
        public bool IsAggregateMode
        {
            get => !_isPerSiteMode;
            set
            {
                if (IsAggregateMode == value) return;
                // Routed through IsPerSiteMode so both properties notify and the rows rebuild in
                // one place.
                IsPerSiteMode = !value;
            }
        }

        private string _scopeDescription;

        /// <summary>A short line describing what the heatmap currently represents,
        /// so the user always knows which view it's showing.</summary>
        public string ScopeDescription
        {
            get => _scopeDescription;
            private set
            {
                _scopeDescription = value;
                RaisePropertyChanged(nameof(ScopeDescription));
            }
        }

        /// <summary>Rebuilds the rows on the UI thread whenever a site is added, removed or updated.</summary>
        private void OnSitesChanged(object sender, Site e) => GuiUtils.Invoke(RefreshView);

        /// <summary>
        /// Rows are cleared first and rebuilt from scratch, so no row from a previous mode or
        /// removed site survives.
        /// </summary>
        private void RefreshView()
        {
            IReadOnlyList<Site> sites = _sites.GetAll();
            Rows.Clear();
            // With no sites the grid stays empty and only the description changes; the service is
            // not queried.
            if (sites.Count == 0)
            {
                ScopeDescription = Loc.Get("Dock_HeatmapEmpty");
                return;
            }

            if (IsPerSiteMode)
            {
                foreach (Site site in sites)
                {
                    // An unnamed site shows its URL as the label and no sublabel, so the URL never
                    // appears twice.
                    string name = string.IsNullOrWhiteSpace(site.Name) ? site.Url : site.Name;
                    string url = string.IsNullOrWhiteSpace(site.Name) ? null : site.Url;

                    List<HeatmapCellVm> cells = _heatmap.BuildForSite(site)
                        .Select(b => BuildCell(b, name, url))
                        .ToList();

                    Rows.Add(new HeatmapRowVm(name, url, cells, isAggregate: false));
                }

                // The per-site description carries the site count, such as 3 for three rows.
                ScopeDescription = Loc.Get("Dock_HeatmapPerSites", sites.Count);
            }
            else
            {
                IReadOnlyList<HeatmapBucket> buckets = _heatmap.BuildAggregated();
                string label = Loc.Get("Dock_HeatmapAggregateRow");
                string description = Loc.Get("Dock_HeatmapAggregateSub", sites.Count);
                List<HeatmapCellVm> cells = buckets.Select(b => BuildAggregateCell(b, label, description)).ToList();

                Rows.Add(new HeatmapRowVm(label, description, cells, isAggregate: true));
                ScopeDescription = description;
            }
        }

        /// <summary>
        /// Labels the last 24 hours on the top axis, oldest first: every third hour
        /// (and the current one) gets a real timestamp, every hour in between an
        /// empty string.
        /// </summary>
        private void BuildHourLabels()
        {
            HourLabels.Clear();
            DateTime now = DateTime.Now;
            // Truncated to the whole hour, so at 14:37 the newest label reads 14:00 and the
            // oldest, 23 hours earlier, 15:00 of the previous day.
            DateTime hoursEnd = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            const int cells = 24;

            for (int i = cells - 1; i >= 0; i--)
            {
                DateTime bucketEnd = hoursEnd.AddHours(-i);
                // i == 0 is already covered by i % 3 == 0; labeled offsets are 21, 18 … 3, 0,
                // giving eight timestamps among 24 slots.
                bool isLabeled = i == 0 || i % 3 == 0;
                HourLabels.Add(new HourLabelVm(isLabeled ? bucketEnd.ToString("HH:00") : string.Empty));
            }
        }

        /// <summary>Per-site cell — attributes the status to this site.</summary>
        private static HeatmapCellVm BuildCell(HeatmapBucket bucket, string siteName, string siteUrl)
        {
            DateTime start = bucket.StartUtc.ToLocalTime();
            DateTime end = bucket.EndUtc.ToLocalTime();
            // Range text uses the current culture's default date-time format.
            string rangeText = string.Format("{0}–{1}", start, end);
            string timeText = start.ToString("HH:00");
            string offlineText = null;
            // Offline seconds are shown only for non-online buckets that actually record downtime.
            if (bucket.State != HeatmapState.Online && bucket.OfflineSeconds > 0)
                offlineText = Loc.Get("Dock_HeatmapCellOffline", bucket.OfflineSeconds);
            return new HeatmapCellVm(bucket, siteName, siteUrl, rangeText, StateLabel(bucket.State), offlineText, timeText);
        }

        /// <summary>Aggregate cell — roll-up: mentions the offline count and the dominant site.</summary>
        private static HeatmapCellVm BuildAggregateCell(HeatmapBucket bucket, string siteName, string siteUrl)
        {
            DateTime start = bucket.StartUtc.ToLocalTime();
            DateTime end = bucket.EndUtc.ToLocalTime();
            string rangeText = string.Format("{0}–{1}", start, end);
            string timeText = start.ToString("HH:00");
            string offlineText = null;
            if (bucket.State != HeatmapState.Online && bucket.OfflineSiteCount > 0)
            {
                // Without a dominant site name the text falls back to the plain offline count.
                offlineText = !string.IsNullOrEmpty(bucket.DominantSiteName)
                    ? Loc.Get("Dock_HeatmapCellOfflineByChecks", bucket.OfflineSiteCount, bucket.DominantSiteName)
                    : Loc.Get("Dock_HeatmapCellOfflineCount", bucket.OfflineSiteCount);
            }
            return new HeatmapCellVm(bucket, siteName, siteUrl, rangeText, StateLabel(bucket.State), offlineText, timeText);
        }

        private static string StateLabel(HeatmapState state)
        {
            switch (state)
            {
                case HeatmapState.Online:
                    return Loc.Get("Dock_HeatmapStateOnline");
                case HeatmapState.Degraded:
                    return Loc.Get("Dock_HeatmapStateDegraded");
                case HeatmapState.Offline:
                    return Loc.Get("Dock_HeatmapStateOffline");
                default:
                    // Any state other than the three named ones is shown as no data.
                    return Loc.Get("Dock_HeatmapStateNoData");
            }
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            // The axis is rebuilt on each tick too, so labels shift when the hour rolls over.
            BuildHourLabels();
            RefreshView();
        }
    }
}
