using System;
using System.Collections.Generic;

namespace CalvaLix.Models.Sites
{
    /// <summary>
    /// Persisted model of one watched address: request settings, schedule, and the outcome of the
    /// most recent check.
    /// </summary>
    public class Site
    {
        // Stable identifier for the entry, generated at creation.
        private string id = Guid.NewGuid().ToString();
        /// <summary>
        /// Setter exists so stored entries keep their saved id on load instead of the freshly
        /// generated one.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Defaults to one check per minute.
        /// </summary>
        public int IntervalSeconds { get; set; } = 60;

        public bool IsPaused { get; set; } = false;

        /// <summary>
        /// UTC time the site was paused; null while it is running.
        /// </summary>
        public System.DateTime? PausedAtUtc { get; set; } = null;

        // HTTP method used when checking the URL.
        public string Method { get; set; } = "GET";

        // Optional list of HTTP headers attached to every status check.
        public List<HttpHeader> Headers { get; set; } = new List<HttpHeader>();

        // Optional request body.
        public string Body { get; set; }

        // Content-Type to send alongside Body.
        public string BodyContentType { get; set; } = "text/plain";

        // HTTP Basic Auth username.
        public string BasicAuthUsername { get; set; }

        // HTTP Basic Auth password.
        public string BasicAuthPassword { get; set; }

        // Whether redirects are followed when checking the URL.
        public bool FollowRedirects { get; set; } = true;

        // Per-site request timeout.
        public int TimeoutSeconds { get; set; } = 10;

        // Status codes that count as a successful check.
        public List<int> ExpectedStatusCodes { get; set; } = new List<int>();

        /// <summary>
        /// Starts as Unknown so the first completed check is not treated as a notifiable
        /// transition.
        /// </summary>
        public SiteStatus LastStatus { get; set; } = SiteStatus.Unknown;

        // UTC timestamp of the last check. Null means the site has never been checked.
        public DateTime? LastCheckedAt { get; set; }

        // Round-trip time of the last check in whole milliseconds; null if unknown.
        public int? LastResponseTimeMs { get; set; }

        // HTTP status code returned by the last check; null when the request failed before
        // getting a response.
        public int? LastStatusCode { get; set; }

        // Human-readable error from the last failed check.
        public string LastError { get; set; }

        // When the site was added.
        public DateTime DateAdded { get; set; } = DateTime.UtcNow;
    }

    // Represents a single row in the event log: one per site status check.
    public class SiteCheckEvent
    {
        /// <summary>
        /// Each event gets its own id at construction unless a loaded value overwrites it.
        /// </summary>
        private string id = Guid.NewGuid().ToString();
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Copies of the site's id, name and URL at check time, so the row stays readable if the
        /// site is later renamed or removed.
        /// </summary>
        public string SiteId { get; set; }

        public string SiteName { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Defaults to the time the event object is created, in UTC.
        /// </summary>
        public DateTime At { get; set; } = DateTime.UtcNow;

        // Transition: what the site moved from/to.
        public SiteStatus PreviousStatus { get; set; }

        public SiteStatus NewStatus { get; set; }

        // HTTP status code returned by the probe; null when the request failed before getting a
        // response.
        public int? StatusCode { get; set; }

        // Round-trip latency of the probe in milliseconds; null if unknown.
        public int? ResponseTimeMs { get; set; }

        // Error summary from the probe.
        public string Error { get; set; }
    }
}
