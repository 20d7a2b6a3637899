using CalvaLix.Common.Services;
using CalvaLix.Requests.Notifications.Sites;
using CalvaLix.Services.Monitoring;

namespace CalvaLix.Services.Stats.Implementation
{
    /// <summary>
    /// Listens to every site status change the application publishes and records it.
    /// </summary>
    public class StatsRecorder
    {
        private readonly IStatsService _stats;

        /// <summary>
        /// Subscribing in the constructor means recording starts once this object is resolved;
        /// nothing here unsubscribes.
        /// </summary>
        public StatsRecorder(ITriggerService triggerService, IStatsService stats)
        {
            _stats = stats;
            triggerService.Subscribe<SiteStatusUpdated>(this, OnSiteStatusUpdated);
        }

        private void OnSiteStatusUpdated(SiteStatusUpdated message)
        {
            // Non-transition messages and null are filtered in Record, so every update can be
            // passed on unchecked.
            _stats.Record(message);
        }
    }
}
