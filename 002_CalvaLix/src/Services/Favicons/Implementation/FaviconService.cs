using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CalvaLix.Common.Services.AppInfo;

namespace CalvaLix.Services.Favicons.Implementation
{
    /// <summary>
    /// Cached site favicons.
    ///
    /// A site's favicon barely ever changes, and getting one is a network round-trip
    /// to the site, so results are cached rather than refetched.
    ///
    /// Memory cache in front of a disk cache. <see cref="ImageSource"/> is frozen
    /// so it's safe to share.
    /// </summary>
    public class FaviconService : IFaviconService
    {
        // Short. A slow or dead favicon host has to cost almost nothing — the whole
        // fetch stays off the UI thread, and the icon just isn't there until the
        // timeout hits.
        private static readonly TimeSpan FetchTimeout = TimeSpan.FromSeconds(8);

        // How long a cached failure (no icon found) is trusted before the host is
        // tried again. Icons that were found are kept as they are.
        private static readonly TimeSpan RefreshAfter = TimeSpan.FromDays(7);

        /// <summary>
        /// Caps on how much one fetch will read. ReadCapped can overshoot a cap by up to one
        /// 8192-byte chunk, so a 256KB page read can return as much as 270,335 bytes.
        /// </summary>
        private const int MaxHtml = 256 * 1024;
        private const int MaxIcon = 512 * 1024;

        /// <summary>
        /// Matches any link tag whose rel value contains "icon", such as "icon", "shortcut icon" or
        /// "apple-touch-icon". Tags are tried in page order.
        /// </summary>
        private static readonly Regex IconLink = new Regex(
            @"<link[^>]+rel=[""'][^""']*icon[^""']*[""'][^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex HrefAttribute = new Regex(
            @"href=[""']([^""']+)[""']",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly string _cacheDir;
        private readonly HttpClient _http;

        // Fetches finish on a background thread, so the notification is hopped onto
        // the UI thread when there is one.
        private EventHandler<string> _faviconReady;

        /// <summary>
        /// Keyed by host, ignoring case. A null value is a cached "no icon" and is returned as is,
        /// without refetching.
        /// </summary>
        private readonly ConcurrentDictionary<string, ImageSource> _memory
            = new ConcurrentDictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        // Hosts with a fetch already in flight, so repeated requests for the same
        // host don't queue redundant fetches before the first one has finished.
        private readonly ConcurrentDictionary<string, byte> _inFlight
            = new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);

        public FaviconService(IAppInfoService appInfoService)
        {
            _cacheDir = Path.Combine(appInfoService.DataDir, "favicons");
            try { Directory.CreateDirectory(_cacheDir); } catch (Exception) { }

            // No proxy. Redirects followed — plenty of sites 301 icon.ico to a CDN
            // URL or to a different path on the same domain.
            _http = new HttpClient(new HttpClientHandler
            {
                UseProxy = false,
                AllowAutoRedirect = true,
                MaxAutomaticRedirections = 5,
            });
            _http.Timeout = FetchTimeout;
            _http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", CalvaLixUserAgent);
        }

        // Identifiable, and honest — HttpClient's default is a generic .NET string
        // sites can't tell us apart from any other scraper.
        private const string CalvaLixUserAgent = "CalvaLix/2026.8 (+https://github.com/fenviVel/Dortelin)";
        /// <summary>
        /// Handlers are combined and removed lock-free. If another thread swaps the delegate
        /// between the read and the exchange, the loop retries with the new value, so no
        /// subscription is lost.
        /// </summary>
        public event EventHandler<string> FaviconReady
        {
            add
            {
                EventHandler<string> previous, desired;
                do
                {
                    previous = _faviconReady;
                    desired = (EventHandler<string>)Delegate.Combine(previous, value);
                }
                while (Interlocked.CompareExchange(ref _faviconReady, desired, previous) != previous);
            }
            remove
            {
                EventHandler<string> previous, desired;
                do
                {
                    previous = _faviconReady;
                    desired = (EventHandler<string>)Delegate.Remove(previous, value);
                }
                while (Interlocked.CompareExchange(ref _faviconReady, desired, previous) != previous);
            }
        }

        public ImageSource Get(string description)
        {
            Uri origin = ToOrigin(description);
            if (origin == null) return null;

            ImageSource cached;
            // A host is keyed without scheme or port, so http and https, and every port, share one
            // icon.
            if (_memory.TryGetValue(origin.Host, out cached)) return cached;

            string path = CachePath(origin.Host);
            if (File.Exists(path))
            {
                ImageSource fromDisk = ReadFromDisk(path);
                _memory[origin.Host] = fromDisk;
                // A found icon is kept whatever its age. An empty (failure) file is trusted only
                // for RefreshAfter. For example, one written 3 days ago returns null, and one
                // written 8 days ago falls through to a new fetch. In that second case the memory
                // entry is already null, so later calls return null from memory until Store
                // replaces it.
                if (fromDisk != null ||
                    DateTime.UtcNow - File.GetLastWriteTimeUtc(path) < RefreshAfter)
                {
                    return fromDisk;
                }
            }

            EnsureFetching(origin, description);
            return null;
        }

        private void EnsureFetching(Uri origin, string description)
        {
            // Only the first caller for a host starts a fetch. Everyone else gets null now and
            // hears about the icon through FaviconReady.
            if (!_inFlight.TryAdd(origin.Host, 0)) return;

            Task.Run(async () =>
            {
                byte[] data = null;
                try
                {
                    // The conventional path first; the icons the page declares
                    // itself only when that yields nothing.
                    data = await FetchBytes(new Uri(origin, "/favicon.ico")).ConfigureAwait(false);
                    // This is reached only when /favicon.ico answered without a usable image. If
                    // that request throws (a timeout, for example), control jumps to the catch,
                    // discovery is skipped, and the host is stored as a failure.
                    if (data == null) data = await DiscoverAndFetch(origin).ConfigureAwait(false);
                }
                catch (Exception) { }

                byte[] finalData = data;
                // The host is cleared from in-flight before Store, so the in-flight entry never
                // outlives the task, even when the fetch failed.
                _inFlight.TryRemove(origin.Host, out byte _);

                // Cache it when EVERYTHING fails too, not just on success —
                // otherwise every site without an icon gets refetched on every open.
                Store(origin.Host, finalData);

                // The delegate is snapshotted once, so handlers removed after this point may still
                // get this notification.
                EventHandler<string> handler = _faviconReady;
                if (handler == null) return;
                Dispatcher dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
                // With no WPF application, handlers run on this background thread.
                if (dispatcher == null) handler(this, description);
                else dispatcher.BeginInvoke((Action)delegate { handler(this, description); });
            });
        }

        private async Task<byte[]> DiscoverAndFetch(Uri origin)
        {
            string html;
            using (HttpResponseMessage response = await _http
                .GetAsync(origin, HttpCompletionOption.ResponseHeadersRead)
                .ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode) return null;
                // The page is always decoded as UTF-8, whatever charset it declares. Only the
                // ASCII link tags matter here.
                System.Text.Encoding encoding = Encoding.UTF8;

                // 256KB is far more than enough for any `<head>`, and keeps a single
                // favicon fetch from ever becoming a meaningful download.
                byte[] bytes = await ReadCapped(response, MaxHtml).ConfigureAwait(false);
                html = encoding.GetString(bytes);
            }

            foreach (Match tag in IconLink.Matches(html))
            {
                Match href = HrefAttribute.Match(tag.Value);
                if (!href.Success) continue;

                Uri resolved;
                // Relative hrefs resolve against the origin. An href that stays unparseable after
                // entity decoding is skipped.
                if (!Uri.TryCreate(origin, DecodeHtml(href.Groups[1].Value), out resolved)) continue;
                // Keeps only http and https results, so data:, file: and similar hrefs are never
                // fetched.
                if (resolved.Scheme != Uri.UriSchemeHttp && resolved.Scheme != Uri.UriSchemeHttps) continue;

                byte[] data = await FetchBytes(resolved).ConfigureAwait(false);
                if (data != null) return data;
            }
            return null;
        }

        private async Task<byte[]> FetchBytes(Uri uri)
        {
            using (HttpResponseMessage response = await _http
                .GetAsync(uri, HttpCompletionOption.ResponseHeadersRead)
                .ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode) return null;

                byte[] data = await ReadCapped(response, MaxIcon).ConfigureAwait(false);
                // A signature match does not prove the bytes decode. Decode still returns null for
                // a corrupt image.
                return IsKnownImage(data) ? data : null;   // refused outright if not a real image
            }
        }

        private static string DecodeHtml(string value)
        {
            return WebUtility.HtmlDecode(value).Trim();
        }

        // Reads the response body as raw bytes, stopping once at least `max` bytes
        // have been read.
        private static async Task<byte[]> ReadCapped(HttpResponseMessage response, int max)
        {
            using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (MemoryStream buffer = new MemoryStream())
            {
                byte[] chunk = new byte[8192];
                int read;
                // The cap is checked before each read, so the last chunk may push the buffer past
                // max. The loop also stops at end of stream.
                while (buffer.Length < max && (read = await stream.ReadAsync(chunk, 0, chunk.Length).ConfigureAwait(false)) > 0)
                {
                    buffer.Write(chunk, 0, read);
                }
                return buffer.ToArray();
            }
        }

        private static bool IsKnownImage(byte[] data)
        {
            // Fewer than 8 bytes is rejected before any signature check, so an empty body never
            // counts as an image.
            if (data == null || data.Length < 8) return false;

            // ICO
            if (data[0] == 0 && data[1] == 0 && (data[2] == 1 || data[2] == 2)) return true;
            // PNG
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47) return true;
            // JPEG
            if (data[0] == 0xFF && data[1] == 0xD8) return true;
            // GIF
            if (data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46) return true;
            // BMP
            if (data[0] == 0x42 && data[1] == 0x4D) return true;
            return false;
        }

        /// <summary>Stores a fetch's result. A null result is cached too, as an empty file.</summary>
        private void Store(string host, byte[] data)
        {
            string path = CachePath(host);
            // An empty file marks "no icon". Its write time is what Get ages against RefreshAfter.
            // A failed write leaves only the memory entry.
            try { File.WriteAllBytes(path, data ?? new byte[0]); } catch (Exception) { }
            // Memory gets the decoded image, or null. Decode can also return null for bytes that
            // passed the signature check.
            _memory[host] = data == null ? null : Decode(data);
        }

        private ImageSource ReadFromDisk(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                // A zero-length file is the stored failure marker, not a corrupt image.
                return data.Length == 0 ? null : Decode(data);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Called from background threads, so the image must be frozen before any UI thread can use
        /// it.
        /// </summary>
        private static ImageSource Decode(byte[] data)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                    image.BeginInit();
                    // OnLoad reads all pixels during EndInit. Without it, the bitmap would read
                    // from the stream after the using block has disposed it.
                    image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                    // The image is decoded at 32 pixels wide, with height scaled to match, so a
                    // large touch icon keeps only a small bitmap in memory.
                    image.DecodePixelWidth = 32;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                return null;   // corrupt / not an image — show nothing rather than a broken icon
            }
        }

        private string CachePath(string host)
        {
            // Lowercasing matches the case-insensitive memory keys. The SHA-1 hex gives a
            // 40-character file-safe name for any host.
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(host.ToLowerInvariant()));
                return Path.Combine(_cacheDir, string.Concat(hash.Select(b => b.ToString("x2"))) + ".img");
            }
        }

        /// <summary>Reduces any checker description down to scheme + host — the thing a favicon is keyed on.</summary>
        private static Uri ToOrigin(string description)
        {
            if (string.IsNullOrWhiteSpace(description)) return null;

            Uri uri;
            if (!Uri.TryCreate(description, UriKind.Absolute, out uri)) return null;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return null;

            return new Uri(uri.GetLeftPart(UriPartial.Authority));
        }
    }
}
