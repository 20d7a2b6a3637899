/*
 * Runs the dashboard's site list. OnLoaded fills an observable collection from SitesService and
 * exposes a filtered default view of it. Add, remove and update events from the service are
 * applied on the UI thread through GuiUtils.Invoke. The service properties must be set before
 * OnLoaded, which also subscribes to favicon events, creates the heatmap section and starts a
 * 30-second timer. OnClosing unsubscribes, disposes the heatmap and stops the timer, but leaves
 * Items as they are. Commands either open sub-dialogs over Dialog or pass an item's Id to
 * SitesService.
 */
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Helpers;
using CalvaLix.Models.Sites;
using CalvaLix.Services.Favicons;
using CalvaLix.Services.Monitoring;
using CalvaLix.Services.Stats;
using CalvaLix.ViewModels.Dashboard.Heatmap;
using CalvaLix.Views.Dashboard;
using NeatView.Controls;

namespace CalvaLix.ViewModels.Dashboard
{
    public class DashboardViewModel : DialogViewModel<DashboardView>
    {
        // Feature 20: search query backing field.
        private string _filterText;
        private SiteItemVm _selectedItem;
        private bool _isSearchVisible;
        /// <summary>
        /// Each tick re-raises every row's property changes through RefreshTimings. The timer runs
        /// only between OnLoaded and OnClosing.
        /// </summary>
        private readonly DispatcherTimer _lastCheckTimer;

        public DashboardViewModel()
        {
            Items = new ObservableCollection<SiteItemVm>();
            // The default view wraps Items itself, so setting the filter once here means a query
            // change only needs ItemsView.Refresh().
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            ItemsView.Filter = FilterSite; // Feature 20
            _lastCheckTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            _lastCheckTimer.Tick += OnLastCheckTimerTick;
        }

        /// <summary>
        /// These are set as properties, not through the constructor. OnLoaded and OnClosing use
        /// SitesService without a null check, while FaviconService is checked before each use.
        /// </summary>
        public ISitesService SitesService { get; set; }
        public IHeatmapService HeatmapService { get; set; }
        public IFaviconService FaviconService { get; set; }

        // FEAT-06 aggregated status heatmap section.
        public StatusHeatmapVm Heatmap { get; private set; }

        // The currently loaded dashboard instance.
        // Set on load, cleared on closing.
        internal static DashboardViewModel Current { get; private set; }

        public override string Title => Loc.Get("Dashboard_Title");
        public override object Icon => FlatIcon.Get("IconDashboard");

        public ObservableCollection<SiteItemVm> Items { get; }
        public ICollectionView ItemsView { get; }

        // Feature 20: search query + live filtering.
        public string FilterText
        {
            get => _filterText;
            set
            {
                // Equals treats null and "" as different, so changing "" to null still refreshes
                // the view and raises the change events.
                if (Equals(value, _filterText)) return;
                _filterText = value;
                RaisePropertyChanged(nameof(FilterText));
                // Refresh re-runs FilterSite over every item, and HasNoMatches reads the refreshed
                // view, so both flags are raised only after it.
                ItemsView.Refresh();
                RaisePropertyChanged(nameof(HasNoSites));
                RaisePropertyChanged(nameof(HasNoMatches));
            }
        }

        /// <summary>
        /// The setter has no equality check, so assigning the same item still raises SelectedItem.
        /// </summary>
        public SiteItemVm SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        // True only when there are zero sites at all (not merely no search match).
        public bool HasNoSites => Items.Count == 0;

        // True when sites exist but the current filter matches none of them.
        public bool HasNoMatches => Items.Count > 0 && !ItemsView.Cast<object>().Any();

        // Whether the collapsible search bar in DashboardView is expanded.
        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            private set
            {
                if (_isSearchVisible == value) return;
                _isSearchVisible = value;
                RaisePropertyChanged(nameof(IsSearchVisible));
            }
        }

        /// <summary>
        /// Each read of these properties builds a new command instance.
        /// </summary>
        public ICommand ToggleSearchCommand => new DelegateCommand(ToggleSearch);
        public ICommand AddSiteCommand => new DelegateCommand(AddSite);
        public ICommand EditSiteCommand => new DelegateCommand<SiteItemVm>(EditSite);
        public ICommand RemoveSiteCommand => new DelegateCommand<SiteItemVm>(RemoveSite);
        public ICommand RunNowCommand => new DelegateCommand<SiteItemVm>(RunNow);
        public ICommand TogglePauseCommand => new DelegateCommand<SiteItemVm>(TogglePause);

        /// <summary>
        /// Existing sites are added before the service events are subscribed.
        /// </summary>
        protected override Task OnLoaded()
        {
            foreach (var site in SitesService.GetAll())
                Items.Add(new SiteItemVm(site, FaviconService));

            SitesService.SiteAdded += OnSiteAdded;
            SitesService.SiteRemoved += OnSiteRemoved;
            SitesService.SiteUpdated += OnSiteUpdated;

            Current = this;
            if (FaviconService != null)
                FaviconService.FaviconReady += OnFaviconReady;

            // The heatmap is created here rather than in the constructor because it needs the
            // injected HeatmapService and SitesService.
            Heatmap = new StatusHeatmapVm(HeatmapService, SitesService);
            RaisePropertyChanged(nameof(Heatmap));

            _lastCheckTimer?.Start();

            RaisePropertyChanged(nameof(HasNoSites));
            return Task.CompletedTask;
        }

        protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            SitesService.SiteAdded -= OnSiteAdded;
            SitesService.SiteRemoved -= OnSiteRemoved;
            SitesService.SiteUpdated -= OnSiteUpdated;

            // Current is cleared only if it still points at this instance, so closing an older
            // dashboard leaves a newer one registered.
            if (ReferenceEquals(Current, this))
                Current = null;

            if (FaviconService != null)
                FaviconService.FaviconReady -= OnFaviconReady;

            // Heatmap stays null if the dashboard closes before OnLoaded has run.
            Heatmap?.Dispose();

            _lastCheckTimer?.Stop();

            return base.OnClosing(args);
        }

        private void OnFaviconReady(object sender, string url)
        {
            // A URL that does not parse as absolute is ignored.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var parsed)) return;
            // Items is walked inside GuiUtils.Invoke, the same way the site event handlers below
            // do it.
            GuiUtils.Invoke(() =>
            {
                foreach (var item in Items)
                {
                    if (!Uri.TryCreate(item.Url, UriKind.Absolute, out var siteUri)) continue;
                    if (!string.Equals(
                            siteUri.Host,
                            parsed.Host,
                            StringComparison.OrdinalIgnoreCase))
                        continue;
                    item.RaiseFaviconChanged();
                    item.RaiseAllChanged();
                    break;
                }
            });
        }

        private void OnSiteAdded(object sender, Site site) =>
            GuiUtils.Invoke(() =>
            {
                Items.Add(new SiteItemVm(site, FaviconService));
                // Every row re-raises its changes after an add, not just the new one.
                foreach (var item in Items) item.RaiseAllChanged();
                RaisePropertyChanged(nameof(HasNoSites));
                RaisePropertyChanged(nameof(HasNoMatches));
            });

        private void OnSiteRemoved(object sender, Site site) =>
            GuiUtils.Invoke(() =>
            {
                // Ids are compared ordinally, so case matters. If no Id matches, nothing is
                // removed, but rows and flags are still refreshed.
                var vm = Items.FirstOrDefault(i => string.Equals(i.Id, site.Id, StringComparison.Ordinal));
                if (vm != null) Items.Remove(vm);
                foreach (var item in Items) item.RaiseAllChanged();
                RaisePropertyChanged(nameof(HasNoSites));
                RaisePropertyChanged(nameof(HasNoMatches));
            });

        private void OnSiteUpdated(object sender, Site site) =>
            GuiUtils.Invoke(() =>
            {
                // Only the matching row re-raises its changes. An update for an unknown Id does
                // nothing.
                var vm = Items.FirstOrDefault(i => string.Equals(i.Id, site.Id, StringComparison.Ordinal));
                if (vm != null)
                    vm.RaiseAllChanged();
            });

        /// <summary>
        /// Re-renders every row in place, without rebuilding the collection.
        /// </summary>
        private void RefreshTimings()
        {
            foreach (var item in Items)
                item.RaiseAllChanged();
        }

        private bool FilterSite(object o)
        {
            // A null, empty or whitespace query lets every object through, including objects that
            // are not SiteItemVm.
            if (string.IsNullOrWhiteSpace(_filterText)) return true;
            if (!(o is SiteItemVm item)) return false;
            var needle = _filterText.Trim();
            return (item.Name ?? string.Empty).IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0
                   || (item.Url ?? string.Empty).IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// This method itself never adds to Items; a new row appears only when OnSiteAdded runs.
        /// </summary>
        private async void AddSite()
        {
            var item = new AddSiteDialogViewModel().BuildUp();

            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(item));
        }

        private async void EditSite(SiteItemVm item)
        {
            if (item == null) return;

            // The item's Model is passed into the same dialog type that AddSite uses without one.
            var vm = new AddSiteDialogViewModel(item.Model).BuildUp();

            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(vm));
        }

        private async void RemoveSite(SiteItemVm item)
        {
            if (item == null) return;

            var msgBox = new TextMessageDialogViewModel(
                Loc.Get("Dashboard_RemoveSite_Confirm", item.Name),
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question).BuildUp();

            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(msgBox));
            // The site is removed only on Yes, and the row then leaves Items through
            // OnSiteRemoved.
            if (msgBox.Result == System.Windows.MessageBoxResult.Yes)
                SitesService.Remove(item.Id);
        }

        private void RunNow(SiteItemVm item)
        {
            if (item == null) return;
            // The command only passes the Id to the service; any change to the row comes back
            // through the SiteUpdated event.
            SitesService.CheckNow(item.Id);
        }

        private void TogglePause(SiteItemVm item)
        {
            if (item == null) return;
            SitesService.TogglePause(item.Id);
        }

        /// <summary>
        /// The timer's handler simply delegates to RefreshTimings.
        /// </summary>
        private void OnLastCheckTimerTick(object sender, EventArgs e) => RefreshTimings();

        // Feature 20: toggle the collapsible search bar; collapsing it also
        // clears the query so the filter isn't left silently applied while the
        // user can't see the box.
        private void ToggleSearch()
        {
            IsSearchVisible = !IsSearchVisible;
            if (!IsSearchVisible)
                FilterText = null;
        }
    }
}
