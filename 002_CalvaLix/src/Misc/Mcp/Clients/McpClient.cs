using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NeatView.Controls;
using CalvaLix.Common.Localization;

namespace CalvaLix.Misc.Mcp.Clients
{
    /// <summary>
    /// One AI client the user can connect CalvaLix to.
    /// </summary>
    public class McpClient
    {
        /// <summary>A stable machine id.</summary>
        public string Id { get; set; }

        /// <summary>The product name shown to the user.</summary>
        public string DisplayName { get; set; }

        /// <summary>How the connection is written.</summary>
        public McpSetupKind SetupKind { get; set; }

        /// <summary>The absolute path of the client's config file, if it has one.</summary>
        public string ConfigPath { get; set; }

        /// <summary>
        /// The key this client wants the server registered under, when it differs from the standard
        /// one - Visual Studio files its servers under "servers" instead.
        /// </summary>
        public string ServerMapKey { get; set; } = "mcpServers";

        /// <summary>
        /// Every location this client is known to keep its files in. A client counts as installed
        /// when any of these exists, not just the first.
        /// </summary>
        public List<string> DetectionPaths { get; } = new List<string>();

        /// <summary>True when this client is present on the machine.</summary>
        public bool IsInstalled { get; set; }

        /// <summary>Sort weight. Lower floats to the top.</summary>
        public int Rank { get; set; }

        /// <summary>The <see cref="FlatIcon"/> key of the client's mark.</summary>
        public string LogoKey { get; set; } = "plug";

        /// <summary>
        /// Built fresh from the icon key on each read and scaled to 18x18. It is null when the key
        /// is unknown.
        /// </summary>
        public object Logo
        {
            get
            {
                var glyph = FlatIcon.Get(LogoKey);
                return glyph == null ? null : glyph.Resize(18, 18);
            }
        }

        /// <summary>
        /// Empty rather than null when not installed, so a bound label simply shows nothing.
        /// </summary>
        public string InstalledBadge => IsInstalled ? Loc.Get("McpInstalled") : string.Empty;

        /// <summary>The client's home page.</summary>
        public string HomeUrl { get; set; }

        /// <summary>The line a user runs from a shell to register CalvaLix.</summary>
        public string Command { get; set; }

        /// <summary>The program the command runs.</summary>
        public string CommandExecutable { get; set; }

        /// <summary>
        /// Ordered instructions shown to the user. Each entry is a complete sentence.
        /// </summary>
        public List<string> Steps { get; } = new List<string>();

        /// <summary>
        /// The configuration text that gets shown and copied.
        /// </summary>
        public string Snippet
        {
            get => snippet;
            set => snippet = value;
        }

        /// <summary>What to tell the user once the file is written.</summary>
        public string RestartHint { get; set; }

        private string snippet;

        /// <summary>
        /// The path clients should launch. Prefers the installed launcher, falling back to this
        /// process only if the launcher is not available.
        /// </summary>
        public static string ExecutablePath
        {
            get
            {
                // Each read looks for the launcher and may install it, so this getter can touch
                // the disk.
                var launcher = McpLauncher.InstalledPath() ?? McpLauncher.EnsureInstalled();
                if (!string.IsNullOrEmpty(launcher)) return launcher;

                // GetEntryAssembly can be null when hosted. The fallback then assumes CalvaLix.exe
                // sits in the base directory.
                var self = System.Reflection.Assembly.GetEntryAssembly()?.Location;
                return string.IsNullOrEmpty(self)
                    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalvaLix.exe")
                    : self;
            }
        }

        /// <summary>True when <see cref="ExecutablePath"/> is the launcher, which needs no extra arguments.</summary>
        public static bool UsesLauncher =>
            string.Equals(Path.GetFileName(ExecutablePath), McpLauncher.FileName, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The arguments every stdio client passes to reach the server. Empty under the launcher.
        /// </summary>
        public static string[] LaunchArguments => UsesLauncher
            ? new string[0]
            : new[] { "--mcp-stdio" };
    }
}
