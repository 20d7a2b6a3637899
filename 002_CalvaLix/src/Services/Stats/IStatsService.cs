using System;
using System.Collections.Generic;
using CalvaLix.Models.Sites;
using CalvaLix.Requests.Notifications.Sites;

namespace CalvaLix.Services.Stats
{
    /// <summary>
    /// The history of the sites' status changes.
    /// </summary>
    public interface IStatsService
    {
        void Record(SiteStatusUpdated message);

        IReadOnlyList<SiteCheckEvent> GetAll(DateTime from, DateTime to);

        IReadOnlyList<SiteCheckEvent> GetForSite(string siteId, DateTime from, DateTime to);

        SiteCheckEvent GetLast(string siteId);

        void Clear();
    }
}
