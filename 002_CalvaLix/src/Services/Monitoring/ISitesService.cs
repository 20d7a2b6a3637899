using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalvaLix.Models.Sites;

namespace CalvaLix.Services.Monitoring
{
    /// <summary>
    /// The watched sites: kept, scheduled and checked.
    /// </summary>
    public interface ISitesService
    {
        event EventHandler<Site> SiteAdded;

        event EventHandler<Site> SiteRemoved;

        event EventHandler<Site> SiteUpdated;

        IReadOnlyList<Site> GetAll();

        Site Add(Site site);

        void Update(Site site);

        void Remove(string id);

        Task CheckNow(string id);

        void TogglePause(string id);
    }
}
