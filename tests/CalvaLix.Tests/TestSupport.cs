/*
 * Test helpers for the CalvaLix tests. TempApp builds a fresh data folder under the temp path and
 * registers its AppInfoService and a localization service as process-wide providers. It then opens
 * storage on that folder, and on dispose drops three named databases and deletes the folder.
 * LocalHttp binds an HttpListener to a free loopback port and serves each request on a thread-pool
 * item with a handler the test supplies. WaitUntil polls a condition for tests that wait on
 * background work.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Common.Services.Storage.Implementation;
using CalvaLix.Common.Services.Implementation;
using CalvaLix.Common.Services.Settings.Implementation;

// The app holds one storage service and one AppInfoProvider for the whole process; so do the tests.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaLix.Tests
{
    /// <summary>A temporary data folder opened as App opens its own.</summary>
    public sealed class TempApp : IDisposable
    {
        public TempApp()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "calvalix-test-" + Guid.NewGuid().ToString("N"));
            AppInfo = new AppInfoService(DataDir);
            // Replaces the process-wide provider with this instance's folder, so each new TempApp
            // displaces the last one; the assembly attribute above keeps tests from overlapping.
            AppInfoProvider.Set(AppInfo);
            Loc.Set(new LocalizationService());
            Storage = new LiteDbStorageService(AppInfo);
        }

        public string DataDir { get; }
        public AppInfoService AppInfo { get; }
        public LiteDbStorageService Storage { get; }

        /// <summary>The services the channels and handlers are built with, as the container wires them.</summary>
        public TriggerService Triggers { get; } = new TriggerService();

        private SettingsService _settings;

        /// <summary>
        /// Built on first access, so tests that never touch settings never create the service.
        /// </summary>
        public SettingsService Settings => _settings ?? (_settings = new SettingsService(Storage));

        public void Dispose()
        {
            // Swallowing a failed folder delete keeps cleanup from failing a test that otherwise
            // passed.
            foreach (var name in new[] { "CalvaLix", "stats", "history" }) Storage.DropDatabase(name);
            try { Directory.Delete(DataDir, true); } catch { }
        }

        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            // A last check after the deadline still counts a condition that turned true during the
            // final sleep; the default 10000 ms at 50 ms steps polls about 200 times.
            return condition();
        }
    }

    /// <summary>An HTTP listener on 127.0.0.1 whose answer the test sets.</summary>
    public sealed class LocalHttp : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalHttp(Action<HttpListenerContext> handle)
        {
            // Port 0 makes the OS pick a free port, which is read back and released for
            // HttpListener to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + Port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose stops the listener, which ends this thread.
                    try { context = _listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try { handle(context); } catch { }
                        // Closing even after a throwing handler keeps the client from waiting for
                        // a response.
                        try { context.Response.Close(); } catch { }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get; }
        public string Url { get; }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch { }
        }
    }
}
