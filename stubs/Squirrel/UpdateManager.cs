// Stand-in for the Squirrel updater (not served by any registry here), with only the members
// CalvaLix calls. It reads the release list (a RELEASES file: "<sha1> <name>-<version>-full.nupkg
// <size>" a line) from the update location when that is a local folder; any other location has
// no update. It installs nothing: UpdateApp reports its progress and returns the release, and
// RestartAppWhenExited starts nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NuGet;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public ReleaseEntry(string fileName, SemanticVersion version)
        {
            Filename = fileName;
            Version = version;
        }

        public string Filename { get; }

        public SemanticVersion Version { get; }
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();

        public ReleaseEntry FutureReleaseEntry { get; set; }
    }

    public class UpdateManager : IDisposable
    {
        private static readonly Regex ReleaseLine = new Regex(@"^\s*[0-9a-fA-F]+\s+(?<file>\S+?-(?<version>\d+(\.\d+){1,3}(-[0-9A-Za-z]+)?)-(full|delta)\.nupkg)\s+\d+\s*$");
        private readonly string _updateUrlOrPath;

        public UpdateManager(string urlOrPath)
        {
            _updateUrlOrPath = urlOrPath;
        }

        public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            var info = new UpdateInfo();
            var releases = Path.Combine(_updateUrlOrPath ?? string.Empty, "RELEASES");
            if (Directory.Exists(_updateUrlOrPath) && File.Exists(releases))
            {
                var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);
                var installed = new SemanticVersion(current.Major, current.Minor, Math.Max(0, current.Build), string.Empty);
                info.ReleasesToApply.AddRange(File.ReadAllLines(releases)
                    .Select(line => ReleaseLine.Match(line))
                    .Where(m => m.Success)
                    .Select(m => new ReleaseEntry(m.Groups["file"].Value, SemanticVersion.Parse(m.Groups["version"].Value)))
                    .Where(r => r.Version > installed)
                    .OrderBy(r => r.Version));
                info.FutureReleaseEntry = info.ReleasesToApply.LastOrDefault();
            }

            progress?.Invoke(100);
            return Task.FromResult(info);
        }

        public async Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            var info = await CheckForUpdate(false, null);
            progress?.Invoke(100);
            return info.FutureReleaseEntry;
        }

        public static Task RestartAppWhenExited(string exeToStart = null, string arguments = null)
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
