/*
 * Heartbeat record whose defaults are set per instance: a new Guid id as 32 hex digits without
 * hyphens and the current UTC time, both replaceable through the setters.
 */
using System;

namespace CalvaLix.Models
{
    public class AppHeartbeat
    {
        private string _id = Guid.NewGuid().ToString("N");
        private DateTime _atUtc = DateTime.UtcNow;

        public AppHeartbeat()
        {
        }

        public string Id
        {
            set => _id = value;
            get => _id;
        }

        public DateTime AtUtc
        {
            set => _atUtc = value;
            get => _atUtc;
        }
    }
}
