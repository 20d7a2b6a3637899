using System.Collections.Generic;
using CalvaLix.Models.Sites;

namespace CalvaLix.Services.Stats
{
    /// <summary>
    /// The last 24 hours as hourly buckets, for one site or for all.
    /// </summary>
    public interface IHeatmapService
    {
        int BucketMinutes { get; }

        int BucketCount { get; }

        IReadOnlyList<HeatmapBucket> BuildAggregated();

        IReadOnlyList<HeatmapBucket> BuildForSite(Site site);
    }
}
