using System;
using System.Threading.Tasks;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Settings;
using RalroRel.HttpServer;

namespace CalvaLix.Services.StatusServer.Implementation
{
    /// <summary>
    /// Owns the registered status handler on the shared HTTP listener.
    /// The page is served only when the setting is on, and added/removed
    /// live when the setting changes.
    /// </summary>
    public class StatusServerService : IStatusServerService
    {
        private readonly ISettingService _settingService;
        private readonly Monitoring.ISitesService _sitesService;

        private StatusServerHandler _handler;
        private bool _isRunning;

        private EventHandler _stateChanged;

        public StatusServerService(
            ISettingService settingService,
            Monitoring.ISitesService sitesService)
        {
            _settingService = settingService;
            _sitesService = sitesService;
        }

        public event EventHandler StateChanged
        {
            add { _stateChanged += value; }
            remove { _stateChanged -= value; }
        }

        public bool IsRunning => _isRunning;

        /// <summary>
        /// Null while the listener is not running or has no port yet; the handler id forms the path
        /// segment after the server base URL.
        /// </summary>
        public string Url => _isRunning && HttpServer.Port.HasValue
            ? HttpServer.Url + "/" + (_handler?.HttpRequestHandlerId ?? "")
            : null;

        public void StartIfEnabled()
        {
            var settings = _settingService.GetSettings<SettingsHttpServer>();
            if (!settings.Enabled)
                return;

            StartListener();
        }

        public void Stop()
        {
            // Calling Stop when not running is a no-op and raises no event.
            if (!_isRunning)
                return;

            // Only the page's handler goes: the MCP API is served by the same listener and stays up.
            HttpServer.RemoveHandler(_handler);
            _handler = null;
            _isRunning = false;
            _stateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ApplySettings()
        {
            var settings = _settingService.GetSettings<SettingsHttpServer>();

            if (settings.Enabled && !_isRunning)
                StartListener();
            else if (!settings.Enabled && _isRunning)
                Stop();
        }

        // -------------------------------------------------------------- internal

        private void StartListener()
        {
            // Guards against a second start, so the handler is never registered twice and Start is
            // not called while a start is pending.
            if (_isRunning)
                return;

            // Lazily create and register the handler.
            if (_handler == null)
            {
                _handler = new StatusServerHandler(_sitesService, _settingService);
                HttpServer.AddHandler(_handler);
            }

            // Set before the background start so a rapid second call returns early; reset to false
            // only if Start throws.
            _isRunning = true;

            // Fire-and-forget Start so the caller is not blocked.
            Task.Run(delegate
            {
                try
                {
                    HttpServer.Start();
                }
                catch
                {
                    _isRunning = false;
                }
                // Raised on a pool thread in both the success and failure cases, so subscribers
                // must marshal to the UI thread themselves.
                _stateChanged?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
