/*
 * Immutable display record for one heatmap cell. The caller supplies the bucket plus every text
 * already formatted, and the properties only hand them back. State is read from the stored bucket
 * on each access.
 */
using CalvaLix.Services.Stats;

namespace CalvaLix.Views.Dashboard.Heatmap {

    /// <summary>
    /// Pre-formatted view of one heatmap bucket.
    /// </summary>
    public class HeatmapCellVm {

        private readonly HeatmapBucket _bucket;
        private readonly string _title;
        private readonly string _subtitle;
        private readonly string _timeRange;
        private readonly string _statusText;
        /// <summary>
        /// The two nullable texts are optional and may be null, while the other texts are expected
        /// to be non-null.
        /// </summary>
        private readonly string? _detailText;
        private readonly string? _dateText;

        public HeatmapCellVm(
            HeatmapBucket bucket,
            string title,
            string subtitle,
            string timeRange,
            string statusText,
            string? detailText,
            string? dateText) {

            _bucket = bucket;
            _title = title;
            _subtitle = subtitle;
            _timeRange = timeRange;
            _statusText = statusText;
            _detailText = detailText;
            _dateText = dateText;
        }

        public HeatmapBucket Bucket => _bucket;

        public HeatmapState State => _bucket.State;

        public string Title => _title;

        public string Subtitle => _subtitle;

        public string TimeRange => _timeRange;

        public string StatusText => _statusText;

        public string? DetailText => _detailText;

        public string? DateText => _dateText;
    }
}
