using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Mcp.Bridge;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Settings;

namespace CalvaLix.Misc
{
    internal static class CalvaLixMcpHost
    {
        /// <summary>
        /// Single adapter that hands the static members below to the bridge library.
        /// </summary>
        public static readonly IMcpHost Instance = new CalvaLixIMcpHost();

        private sealed class CalvaLixIMcpHost : IMcpHost
        {
            public string DataDir => CalvaLixMcpHost.DataDir;
            public string AppVersion => CalvaLixMcpHost.AppVersion;
            public string ServerName => "calvalix-mcp";
            public bool Enabled => CalvaLixMcpHost.Enabled;
            public bool WriteEnabled => CalvaLixMcpHost.WriteEnabled;
            public bool AutomationEnabled => CalvaLixMcpHost.AutomationEnabled;
            public Task<T> OnUi<T>(Func<Task<T>> work) => CalvaLixMcpHost.OnUi(work);
            public void Log(string message, Exception ex = null) => CalvaLixMcpHost.Log(message, ex);
        }

        /// <summary>CalvaLix has no automation-only surface.</summary>
        public static bool AutomationEnabled => false;

        /// <summary>
        ///     Enablement is read from settings on every call rather than captured at startup, so the
        ///     "Enable MCP" setting takes effect immediately without a restart. The
        ///     <c>CALVALIX_MCP_ENABLED</c> env var acts as an override.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                // When the variable is exactly 1, MCP is forced on whatever the setting says. Any
                // other value falls through to the setting.
                var env = Environment.GetEnvironmentVariable("CALVALIX_MCP_ENABLED");
                if (env == "1") return true;
                return SettingsMcp()?.Enabled ?? false;
            }
        }

        /// <summary>
        ///     Read-only vs. write enablement. Read at execution time, like <see cref="Enabled" />, so
        ///     toggling it takes effect without a restart.
        /// </summary>
        public static bool WriteEnabled
        {
            get
            {
                // The same variable also forces write access on.
                var env = Environment.GetEnvironmentVariable("CALVALIX_MCP_ENABLED");
                if (env == "1") return true;
                return SettingsMcp()?.WriteEnabled ?? false;
            }
        }

        /// <summary>
        /// Returns null when the container or settings service is not ready, so callers read that
        /// as off.
        /// </summary>
        private static SettingsMcp SettingsMcp()
        {
            try
            {
                return ContainerService.GetContainer().Resolve<ISettingService>().GetSettings<SettingsMcp>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string DataDir
        {
            get
            {
                try
                {
                    return AppInfoProvider.Instance.DataDir;
                }
                catch (Exception)
                {
                    // Fallback keeps the bridge usable if the AppInfo service is not registered yet.
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalvaLix");
                }
            }
        }

        /// <summary>
        /// Creates the folder on every read. A failure is ignored and the path is still returned.
        /// </summary>
        public static string LogsDir
        {
            get
            {
                var logs = Path.Combine(DataDir, "Logs");
                try
                {
                    Directory.CreateDirectory(logs);
                }
                catch (Exception)
                {
                }

                return logs;
            }
        }

        public static string AppVersion
        {
            get
            {
                try
                {
                    return AppInfoProvider.Instance.Version;
                }
                catch (Exception)
                {
                    // Fallback version for when the AppInfo service cannot be resolved.
                    return "2026.9.3.0";
                }
            }
        }

        /// <summary>
        ///     Marshal a UI-affecting bridge operation onto the WPF dispatcher and await it, so it never
        ///     touches a UI-owned service from the HTTP request thread. Inline when no dispatcher exists
        ///     (tests or shutdown).
        /// </summary>
        public static async Task<T> OnUi<T>(Func<Task<T>> work)
        {
            // With no WPF application, for example in tests or during shutdown, the work runs
            // inline on the calling thread.
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher == null)
                return await work();

            // Awaits twice: InvokeAsync yields the work's Task, and that Task is then awaited for
            // the result.
            return await await dispatcher.InvokeAsync(work);
        }

        /// <summary>
        /// Never throws. Errors go to a per-day file in LogsDir, and logging failures are
        /// swallowed.
        /// </summary>
        public static void Log(string message, Exception exception = null)
        {
            try
            {
                var line = DateTime.Now.ToString("u") + " [error] " + message +
                           (exception == null ? string.Empty : Environment.NewLine + exception);
                File.AppendAllText(
                    Path.Combine(LogsDir, "calvalix-mcp-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    line + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
