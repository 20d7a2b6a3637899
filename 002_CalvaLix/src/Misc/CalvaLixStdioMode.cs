/*
 * Runs the MCP stdio proxy in place of the UI when a trigger flag is present: IsRequested checks
 * for the flags, and Run builds the proxy options from the arguments and the entry assembly, then
 * returns McpStdioProxy.Run's task.
 */
using Mcp.Bridge;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace CalvaLix.Misc
{
    /// <summary>Detects <c>--mcp-stdio</c> and runs the bridge proxy instead of the UI.</summary>
    internal static partial class CalvaLixStdioMode
    {
        /// <summary>
        /// Both flags must match exactly, including case, and may appear anywhere in args; null
        /// args give false.
        /// </summary>
        public static bool IsRequested(string[] args)
        {
            return args != null &&
                   (Array.IndexOf(args, "--mcp-stdio") >= 0 || Array.IndexOf(args, "--mcp-server") >= 0);
        }

        public static Task Run(string[] args)
        {
            // The same override also becomes LaunchArguments, so a relaunched app gets --data with
            // the same folder; without an override the default local-app-data folder is used and
            // no arguments are passed.
            var dataDir = DataDirOverride(args);
            var entry = Assembly.GetEntryAssembly();

            return McpStdioProxy.Run(new McpStdioProxy.ProxyOptions
            {
                // Resolved before the UI exists so a relaunch finds the pinned data directory.
                DataDir = dataDir ?? DefaultDataDir(),
                ExecutablePath = entry == null ? null : entry.Location,
                LaunchArguments = dataDir == null ? string.Empty : "--data \"" + dataDir + "\"",
                ServerName = "calvalix-mcp",
                AppVersion = entry == null || entry.GetName().Version == null ? "2026.9.3.0" : entry.GetName().Version.ToString(),
                ToolsFallback = () => FallbackTools()
            });
        }

        internal static string DataDirOverride(string[] args)
        {
            if (args == null) return null;

            // Only the first --data= or --data <dir> argument is used.
            var index = Array.FindIndex(args, arg => arg.StartsWith("--data=", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--data", StringComparison.OrdinalIgnoreCase));
            if (index < 0) return null;

            // If the argument is longer than "--data", it is the "--data=dir" form and the value
            // follows the '='; otherwise the next argument is taken, or empty when "--data" comes
            // last. Example: "--data=C:\x" gives C:\x, while "--data=" or a trailing "--data"
            // gives null.
            var dataArg = args[index].Length > "--data".Length ? args[index].Substring("--data=".Length) : index + 1 < args.Length ? args[index + 1] : string.Empty;
            var value = dataArg.Trim('"');
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        private static string DefaultDataDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalvaLix");
        }
    }
}
