/*
 * An unchanging snapshot of a site's latest check, copied from a Site when it is constructed, plus
 * flags saying whether the status changed and whether that change should be notified.
 */
using CalvaLix.Models.Sites;

namespace CalvaLix.Requests.Notifications.Sites
{
    public class SiteStatusUpdated
    {
        public SiteStatusUpdated(Site site, SiteStatus previousStatus)
        {
            Site = site;
            SiteId = site?.Id;
            SiteName = site?.Name;
            Url = site?.Url;
            // Every copy tolerates a null site: Method falls back to GET, NewStatus to Unknown,
            // and the other fields to null.
            Method = site?.Method ?? "GET";
            PreviousStatus = previousStatus;
            NewStatus = site?.LastStatus ?? SiteStatus.Unknown;
            StatusCode = site?.LastStatusCode;
            ResponseTimeMs = site?.LastResponseTimeMs;
            Error = site?.LastError;
            // A site that has never been checked gets the construction time here instead of null.
            CheckedAt = site?.LastCheckedAt ?? System.DateTime.UtcNow;
        }

        public Site Site { get; }

        public string SiteId { get; }

        public string SiteName { get; }

        public string Url { get; }

        public string Method { get; }

        public SiteStatus PreviousStatus { get; }

        public SiteStatus NewStatus { get; }

        public int? StatusCode { get; }

        public int? ResponseTimeMs { get; }

        public string Error { get; }

        public System.DateTime CheckedAt { get; }

        /// <summary>
        /// For example, a first check going from Unknown to Online is a transition but is not
        /// notifiable.
        /// </summary>
        public bool IsTransition => PreviousStatus != NewStatus;

        // "Notifiable" transition: the status changed and the previous status was known.
        public bool IsNotifiable => IsTransition && PreviousStatus != SiteStatus.Unknown;

        /// <summary>
        /// Builds a fixed example that goes from Online to Offline with a 503, so IsTransition and
        /// IsNotifiable are both true.
        /// </summary>
        public static SiteStatusUpdated BuildSample()
        {
            var site = new Site
            {
                Id = "00000000-0000-0000-0000-000000000001",
                Name = "Example Site",
                Url = "https://example.com",
                Method = "GET",
                IntervalSeconds = 60,
                LastStatus = SiteStatus.Offline,
                LastStatusCode = 503,
                LastResponseTimeMs = 142,
                LastError = null,
                LastCheckedAt = System.DateTime.UtcNow,
            };

            return new SiteStatusUpdated(site, SiteStatus.Online);
        }
    }
}
