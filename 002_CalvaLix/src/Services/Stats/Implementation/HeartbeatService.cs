/*
 * Stores app-running timestamps in the "heartbeat" collection of the "history" database. Record
 * inserts the current UTC time. GetRange and Prune load every row and filter in memory after
 * converting their bounds to UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalvaLix.Common.Services.Storage;
using CalvaLix.Models;

namespace CalvaLix.Services.Stats.Implementation
{
    public class HeartbeatService : IHeartbeatService
    {
        private readonly IDatabaseCollection<AppHeartbeat> _collection;

        public HeartbeatService(IStorageService storageService)
        {
            _collection = storageService.GetDatabase("history").GetCollection<AppHeartbeat>("heartbeat");
        }

        public void Record()
        {
            try
            {
                // A failed insert is swallowed, so a tick is lost but the timer caller never sees
                // an exception.
                _collection.Insert(new AppHeartbeat { AtUtc = DateTime.UtcNow });
            }
            catch (Exception)
            {
                // swallow — 心跳丢一个 tick 无伤大雅
            }
        }

        public IReadOnlyList<AppHeartbeat> GetRange(DateTime fromUtc, DateTime toUtc)
        {
            var from = ToUtc(fromUtc);
            var to = ToUtc(toUtc);

            // Both bounds are inclusive and the results come back oldest first.
            return _collection
                .FindAll()
                .Where(x => x.AtUtc >= from && x.AtUtc <= to)
                .OrderBy(x => x.AtUtc)
                .ToList();
        }

        public void Prune(DateTime olderThanUtc)
        {
            var cutoff = ToUtc(olderThanUtc);
            // ToList captures the matching rows before any deletion, so the loop does not change
            // the sequence it is reading. Each row is deleted on its own, and a failed delete
            // skips only that row.
            foreach (AppHeartbeat item in _collection.FindAll().Where(x => x.AtUtc < cutoff).ToList())
            {
                try
                {
                    _collection.Delete(item.Id);
                }
                catch
                {
                    // 单条删除失败先忽略；窗口外的多余行只占空间、不影响口径。
                }
            }
        }

        private static DateTime ToUtc(DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Utc: return value;
                case DateTimeKind.Local: return value.ToUniversalTime();
                // An Unspecified value is relabelled as UTC, not converted, so 08:00 stays 08:00.
                // A Local value is shifted by the machine's offset.
                default: return DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
    }
}
