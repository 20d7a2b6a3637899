using System;
using System.IO;
using System.Reflection;

namespace CalvaLix.Misc
{
    /// <summary>
    /// Keeps a copy of the bundled stdio launcher in a fixed folder above the versioned app folder.
    /// </summary>
    internal static class McpLauncher
    {
        public const string FileName = "calvalix-mcp.exe";

        /// <summary>
        ///     Copies the bundled launcher into the data folder above the running version folder
        ///     when it differs from the installed copy. Returns the installed path, or null when
        ///     there is nothing to install into.
        /// </summary>
        public static string EnsureInstalled()
        {
            // Any IO or permission failure is logged and reported as null, so startup never fails
            // because of the launcher.
            try
            {
                var installDir = InstallDirectory();
                if (installDir == null) return null;

                var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                if (!File.Exists(source)) return null; // launcher not bundled in this build

                var target = Path.Combine(installDir, FileName);
                if (ShouldCopy(source, target))
                    File.Copy(source, target, overwrite: true);

                // Checks the target again, because a failed compare or skipped copy may leave
                // nothing installed.
                return File.Exists(target) ? target : null;
            }
            catch (Exception ex)
            {
                CalvaLixMcpHost.Log("Could not install the MCP launcher", ex);
                return null;
            }
        }

        /// <summary>The installed launcher path, or null when not installed/unknown.</summary>
        public static string InstalledPath()
        {
            // Read-only lookup. Failures are not logged and simply give null.
            try
            {
                var installDir = InstallDirectory();
                if (installDir == null) return null;

                var installed = Path.Combine(installDir, FileName);
                return File.Exists(installed) ? installed : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Installs only when running from a version subfolder whose parent holds snapshot.json.
        /// Otherwise it returns null.
        /// </summary>
        private static string InstallDirectory()
        {
            var current = Assembly.GetEntryAssembly();
            // Falls back to the AppDomain base directory when there is no entry assembly, as under
            // some hosts.
            var runningDir = Path.GetDirectoryName(current == null ? AppDomain.CurrentDomain.BaseDirectory : current.Location);
            if (string.IsNullOrEmpty(runningDir))
                return null;

            // Removes a trailing separator, so GetFileName returns the folder name and not an
            // empty string.
            runningDir = runningDir.TrimEnd(Path.DirectorySeparatorChar);
            if (!IsDataSubfolder(Path.GetFileName(runningDir)))
                return null; // not running from a version subfolder — nothing stable to self-manage.

            var dataDir = Path.GetDirectoryName(runningDir);
            if (string.IsNullOrEmpty(dataDir))
                return null;

            return File.Exists(Path.Combine(dataDir, "snapshot.json")) ? dataDir : null;
        }

        /// <summary>A well-formed prefix + version data-subfolder name.</summary>
        private static bool IsDataSubfolder(string name)
        {
            if (string.IsNullOrEmpty(name) || !name.StartsWith("app-", StringComparison.OrdinalIgnoreCase))
                return false;

            // The folder name must start with app- and the rest must parse as a Version.
            return Version.TryParse(name.Substring(4), out _);
        }

        /// <summary>Copy only when the source is a different file than the installed one.</summary>
        private static bool ShouldCopy(string source, string target)
        {
            // If nothing is installed yet, the launcher is always copied.
            if (!File.Exists(target))
                return true;

            try
            {
                var sourceVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(source).FileVersion;
                var targetVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(target).FileVersion;
                // Compares file versions only. Two builds with the same FileVersion are treated as
                // the same file.
                return !string.Equals(sourceVersion, targetVersion, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return true; // can't compare — copy the source over
            }
        }
    }
}
