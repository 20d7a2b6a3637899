using System;
using System.Collections.Generic;
using CalvaLix.Models;

namespace CalvaLix.Services.Stats
{
    /// <summary>
    /// The app's own heartbeats: when it was running to watch the sites.
    /// </summary>
    public interface IHeartbeatService
    {
        void Record();

        IReadOnlyList<AppHeartbeat> GetRange(DateTime fromUtc, DateTime toUtc);

        void Prune(DateTime olderThanUtc);
    }
}
