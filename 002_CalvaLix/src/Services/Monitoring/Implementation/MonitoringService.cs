using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.Storage;
using CalvaLix.Models.Sites;
using CalvaLix.Requests.Notifications.Sites;

namespace CalvaLix.Services.Monitoring.Implementation;

/// <summary>
/// Periodically checks every configured site.
/// Each site is visited once per its own <see cref="Site.IntervalSeconds"/> interval,
/// independently of every other site. Status changes
/// are broadcast as notifications so the notification channels can react.
/// </summary>
public class MonitoringService : ISitesService, IDisposable
{
    private readonly ITriggerService _triggerService;
    private readonly IDatabaseCollection<Site> _sites;
    private readonly ConcurrentDictionary<string, Site> _all = new();
    private readonly object _stateGate = new();
    private readonly Timer _ticker;

    public event EventHandler<Site> SiteAdded;
    public event EventHandler<Site> SiteRemoved;
    public event EventHandler<Site> SiteUpdated;

    /// <summary>
    /// Runs once per process before any check, so the connection limit and TLS 1.2 flag apply to
    /// every client created later.
    /// </summary>
    static MonitoringService()
    {
        System.Net.ServicePointManager.DefaultConnectionLimit = 100;
        // Adding TLS 1.2 with |= keeps whatever protocols are already enabled; a failure here is
        // ignored so construction still succeeds.
        try
        {
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
        }
        catch { }
    }

    public MonitoringService(IStorageService storageService, ITriggerService triggerService)
    {
        _triggerService = triggerService;
        _sites = storageService.GetDatabase(Constants.DatabaseName).GetCollection<Site>(Constants.SitesCollectionName);

        // A fresh session should start from a clean state so every site is checked right away.
        foreach (var site in _sites.FindAll())
        {
            // Persisted results are reset, and LastCheckedAt null makes the first tick treat every
            // unpaused site as due.
            site.LastStatus = SiteStatus.Unknown;
            site.LastCheckedAt = null;
            site.LastStatusCode = null;
            site.LastResponseTimeMs = null;
            site.LastError = null;
            _all[site.Id] = site;
        }

        // Ticks once a second and launches the due sites; each site has its own schedule.
        _ticker = new Timer(DueCheckTick, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    public IReadOnlyList<Site> GetAll()
    {
        return _all.Values.OrderBy(x => x.DateAdded).ToList();
    }

    public Site Add(Site site)
    {
        if (site == null)
            throw new ArgumentNullException(nameof(site));

        if (string.IsNullOrEmpty(site.Id))
            site.Id = Guid.NewGuid().ToString("N");

        if (string.IsNullOrWhiteSpace(site.Name))
            site.Name = site.Url;

        // Intervals below 15 seconds and timeouts below 1 second are raised, e.g. an interval of 5
        // becomes 15 and a timeout of 0 becomes 1.
        site.IntervalSeconds = Math.Max(15, site.IntervalSeconds);
        site.TimeoutSeconds = Math.Max(1, site.TimeoutSeconds);

        _sites.Insert(site);
        _all[site.Id] = site;

        // Check it right away instead of waiting for the next interval.
        lock (_stateGate)
            site.LastCheckedAt = DateTime.UtcNow;

        SiteAdded?.Invoke(this, site);
        Task.Run(() => Check(site));

        return site;
    }

    public void Remove(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        if (!_all.TryRemove(id, out var site))
            return;

        _sites.Delete(id);
        SiteRemoved?.Invoke(this, site);
    }

    public void Update(Site site)
    {
        if (site == null)
            return;

        // The same floors as Add apply to an edit.
        site.IntervalSeconds = Math.Max(15, site.IntervalSeconds);
        site.TimeoutSeconds = Math.Max(1, site.TimeoutSeconds);

        // The stored instance is replaced, so a running Check may still write its result into the
        // old object.
        _all[site.Id] = site;
        _sites.Update(site);
        SiteUpdated?.Invoke(this, site);
    }

    public Task CheckNow(string id)
    {
        if (!_all.TryGetValue(id, out var site))
            return Task.CompletedTask;

        // Stamped under the same lock the ticker uses, so a manual check and a due check do not
        // both start for this site.
        lock (_stateGate)
            site.LastCheckedAt = DateTime.UtcNow;

        return Task.Run(() => Check(site));
    }

    public void TogglePause(string id)
    {
        if (!_all.TryGetValue(id, out var site))
            return;

        site.IsPaused = !site.IsPaused;
        site.PausedAtUtc = site.IsPaused ? DateTime.UtcNow : null;
        Update(site);
    }

    /// <summary>
    /// Ticks once a second and works out which sites are due for a check based on each site's
    /// own interval.
    /// </summary>
    private void DueCheckTick(object state)
    {
        var now = DateTime.UtcNow;

        List<Site> due;
        // Selecting due sites and stamping them happens in one locked step, so a site is never
        // picked by two ticks; a check that runs longer than its interval can still overlap the
        // next one.
        lock (_stateGate)
        {
            due = _all.Values
                .Where(x => !x.IsPaused
                            && (x.LastCheckedAt == null
                                || (now - x.LastCheckedAt.Value).TotalSeconds >= x.IntervalSeconds))
                .ToList();

            foreach (var site in due)
                site.LastCheckedAt = now;
        }

        foreach (var site in due)
            Task.Run(() => Check(site));
    }

    /// <summary>
    /// Never throws for a failed request: every failure becomes Offline with an error text, and a
    /// notification is pushed only when the status differs from the previous one.
    /// </summary>
    private async Task Check(Site site)
    {
        var stopwatch = Stopwatch.StartNew();
        SiteStatus status;
        int? statusCode = null;
        string error = null;

        try
        {
            if (string.IsNullOrWhiteSpace(site.Url) || !Uri.TryCreate(site.Url, UriKind.Absolute, out var uri))
            {
                status = SiteStatus.Offline;
                error = "Invalid URL";
            }
            else
            {
                // The token and the client timeout both use the per-site value, so either one
                // ending the wait surfaces as OperationCanceledException and is reported as
                // "Timeout".
                var timeout = TimeSpan.FromSeconds(Math.Max(1, site.TimeoutSeconds));
                using var cts = new CancellationTokenSource(timeout);

                // A brand-new client per check guarantees the request goes out on a fresh
                // connection: a pooled keep-alive connection can silently break on the peer while
                // looking alive locally, which produced false DOWN notifications.
                using var client = CreateHttpClient(site, timeout);

                using var request = BuildRequest(site, uri);
                // ResponseHeadersRead finishes once the headers arrive, so only the status line is
                // timed and the body is never downloaded.
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                    .ConfigureAwait(false);

                statusCode = (int)response.StatusCode;
                status = IsExpected(site, (int)response.StatusCode, response.IsSuccessStatusCode)
                    ? SiteStatus.Online
                    : SiteStatus.Offline;
            }
        }
        catch (OperationCanceledException)
        {
            status = SiteStatus.Offline;
            error = "Timeout";
        }
        catch (Exception exception)
        {
            status = SiteStatus.Offline;
            error = Unwrap(exception).Message;
        }

        stopwatch.Stop();

        SiteStatus previous;
        lock (_stateGate)
        {
            // Previous and new status are swapped under the lock so that concurrent checks of one
            // site each compare against a consistent value.
            previous = site.LastStatus;
            site.LastStatus = status;
            site.LastStatusCode = statusCode;
            site.LastError = error;
            site.LastResponseTimeMs = (int)stopwatch.ElapsedMilliseconds;
            // Overwrites the start-time stamp with the finish time, so the next interval is
            // counted from when this check ended.
            site.LastCheckedAt = DateTime.UtcNow;
        }

        SiteUpdated?.Invoke(this, site);

        // The first check after startup always moves from Unknown, so it triggers a status-change
        // notification for every site.
        if (previous != status)
            _triggerService.Push(new SiteStatusUpdated(site, previous));
    }

    /// <summary>
    /// Builds a fresh <see cref="HttpClient"/> honouring the per-site redirect preference.
    /// A new instance guarantees a brand-new connection for this check instead of reusing a
    /// pooled keep-alive connection that may have been silently broken by the target peer
    /// (which produced false downtime detections).
    /// </summary>
    private static HttpClient CreateHttpClient(Site site, TimeSpan timeout)
    {
        // Proxies are bypassed and redirects follow the per-site setting; with redirects off, a
        // 3xx response is judged by IsExpected as it stands.
        var handler = new HttpClientHandler
        {
            AllowAutoRedirect = site.FollowRedirects,
            UseProxy = false
        };

        // Ownership passes to HttpClient so disposing the client releases the handler.
        var client = new HttpClient(handler, disposeHandler: true) { Timeout = timeout };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("CalvaLix/Ping (+https://calvalix.example)");
        return client;
    }

    private static HttpRequestMessage BuildRequest(Site site, Uri uri)
    {
        var methodName = string.IsNullOrWhiteSpace(site.Method) ? "GET" : site.Method.Trim().ToUpperInvariant();
        var request = new HttpRequestMessage(new HttpMethod(methodName), uri);

        if (site.Headers != null)
        {
            foreach (var header in site.Headers)
            {
                if (string.IsNullOrWhiteSpace(header?.Name))
                    continue;

                try
                {
                    // Headers are added without validation so that unusual values are still sent;
                    // names that belong on content are rejected by TryAdd or dropped by the catch
                    // rather than failing the check.
                    request.Headers.TryAddWithoutValidation(header.Name, header.Value ?? string.Empty);
                }
                catch { }
            }
        }

        // Basic credentials are encoded as Base64 of UTF-8 "user:password", and a null password
        // becomes empty.
        if (!string.IsNullOrEmpty(site.BasicAuthUsername))
        {
            var raw = Encoding.UTF8.GetBytes(site.BasicAuthUsername + ":" + (site.BasicAuthPassword ?? string.Empty));
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(raw));
        }

        // The body is attached only for POST, PUT, PATCH or DELETE; with GET or HEAD it is
        // ignored.
        if (!string.IsNullOrEmpty(site.Body) && (methodName == "POST" || methodName == "PUT" || methodName == "PATCH" || methodName == "DELETE"))
        {
            var contentType = string.IsNullOrWhiteSpace(site.BodyContentType) ? "text/plain" : site.BodyContentType.Trim();
            // The configured type may carry parameters such as a charset; the body is sent as
            // UTF-8, so that is the charset given.
            var mediaType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
            mediaType.CharSet = Encoding.UTF8.WebName;
            request.Content = new StringContent(site.Body, Encoding.UTF8);
            request.Content.Headers.ContentType = mediaType;
        }

        return request;
    }

    private static bool IsExpected(Site site, int statusCode, bool success)
    {
        // A non-empty expected list replaces the 2xx rule completely, e.g. [401] makes 401 Online
        // and 200 Offline.
        if (site.ExpectedStatusCodes != null && site.ExpectedStatusCodes.Count > 0)
            return site.ExpectedStatusCodes.Contains(statusCode);

        return success;
    }

    /// <summary>
    /// <see cref="HttpClient"/> surfaces DNS/connection failures as a wrapper
    /// (e.g. "An error occurred while sending the request.") with the real cause nested inside.
    /// Without unwrapping it, every kind of failure shows up identically in the logs.
    /// </summary>
    private static Exception Unwrap(Exception exception)
    {
        // Walks to the innermost exception, so a socket or DNS error message is recorded instead
        // of the outer wrapper text.
        while (exception.InnerException != null)
            exception = exception.InnerException;

        return exception;
    }

    public void Dispose()
    {
        _ticker?.Dispose();
    }
}
