/*
 * A console launcher that finds the installed CalvaLix executable under its own base directory and
 * runs it with "--mcp-stdio" first, relaying its stdin to the child and the child's stdout and
 * stderr back byte for byte. Resolve first reads the file version of the stub exe beside the
 * launcher to find app-<version>, then falls back to the highest parseable app-* folder. Main then
 * starts the child, starts three pump threads, waits for exit and returns the child's exit code; 2
 * means nothing was found, 3 means Start returned null, 1 means an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace CalvaLixMcpLauncher
{
    internal static class Program
    {
        private const string AppExeName = "CalvaLix.exe";
        private const string VersionedFolderPrefix = "app-";

        private static int Main(string[] args)
        {
            try
            {
                // BaseDirectory is the launcher's own folder, so the launcher must sit in the
                // install root next to the stub exe.
                string root = AppDomain.CurrentDomain.BaseDirectory;
                string target = Resolve(root);
                if (target == null)
                {
                    Console.Error.WriteLine("[calvalix-mcp] No installed CalvaLix found under \"" + root + "\".");
                    Console.Error.WriteLine("[calvalix-mcp] Reinstall CalvaLix, then copy the setup again from Settings > AI assistants.");
                    return 2;
                }

                // Only the exact value "1" turns this on, and it writes to stderr so stdout
                // carries nothing but the child's protocol bytes.
                string verbose = Environment.GetEnvironmentVariable("CALVALIX_MCP_VERBOSE");
                if (verbose == "1") Console.Error.WriteLine("[calvalix-mcp] using " + target);

                // UseShellExecute must be false for redirection, and all three streams are
                // redirected so the pumps can reach them.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = target,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                // The versioned app reads bundled DLL siblings next to itself, so run it from
                // its own directory. Args carry the MCP mode hint plus extras.
                psi.WorkingDirectory = Path.GetDirectoryName(target) ?? root;
                psi.Arguments = BuildArguments(args);

                using (Process p = Process.Start(psi))
                {
                    if (p == null)
                    {
                        Console.Error.WriteLine("[calvalix-mcp] Could not start \"" + target + "\".");
                        return 3;
                    }

                    // The stdin pump's thread is not kept: it is a background thread, and when the
                    // caller's input ends it closes the child's stdin, which gives the child end
                    // of file.
                    Pump(Console.OpenStandardInput(), p.StandardInput.BaseStream, true);
                    Thread pumpOut = Pump(p.StandardOutput.BaseStream, Console.OpenStandardOutput(), false);
                    Thread pumpErr = Pump(p.StandardError.BaseStream, Console.OpenStandardError(), false);

                    // Main waits for the child, not for input; a stdin pump still blocked on Read
                    // is abandoned, and being a background thread it does not keep the launcher
                    // alive.
                    p.WaitForExit();

                    // Give stdout/stderr a moment to flush before we exit.
                    pumpOut.Join(TimeSpan.FromSeconds(5));
                    // Both joins are time-limited, so a stalled output stream delays the return by
                    // at most seven seconds in all.
                    pumpErr.Join(TimeSpan.FromSeconds(2));
                    return p.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[calvalix-mcp] " + ex.GetType().Name + ": " + ex.Message);
                return 1;
            }
        }

        // Copies bytes in a dedicated thread. Avoids char/encoding handling, so binary and
        // byte-for-byte JSON-RPC are preserved exactly.
        private static Thread Pump(Stream from, Stream to, bool closeTargetAtEnd)
        {
            Thread t = new Thread(delegate()
            {
                byte[] buffer = new byte[8192];
                try
                {
                    int n;
                    // Read returns 0 only at end of stream, and each chunk is flushed at once so a
                    // message reaches the other side without waiting for the buffer to fill.
                    while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        to.Write(buffer, 0, n);
                        to.Flush();
                    }
                }
                catch { /* broken pipe when a client disconnects early */ }
                finally
                {
                    // Only the stdin pump passes true; the output pumps leave the launcher's
                    // console streams open.
                    if (closeTargetAtEnd)
                    {
                        try { to.Close(); } catch { }
                    }
                }
            });
            t.IsBackground = true;
            t.Start();
            return t;
        }

        private static string BuildArguments(string[] args)
        {
            // Drop any caller-supplied mcp-stdio hint, always put it first, then pass the
            // remaining arguments quoted where needed.
            IEnumerable<string> extras = (args ?? new string[0]).Where(delegate(string a)
            {
                // The check ignores case, so args {"--MCP-STDIO", "a b"} become: --mcp-stdio "a
                // b". Null args give just --mcp-stdio.
                return !string.Equals(a, "mcp-stdio", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(a, "--mcp-stdio", StringComparison.OrdinalIgnoreCase);
            }).Select(Quote);
            return string.Join(" ", new[] { "--mcp-stdio" }.Concat(extras));
        }

        private static string Quote(string value)
        {
            // Args containing spaces, tabs or quotes need quoting and escaping.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return value;
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\') { backslashes++; continue; }
                // Backslashes are doubled only when a quote follows, plus one more to escape that
                // quote; elsewhere they stay as typed. Example: say "hi" becomes "say \"hi\"".
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote stays a quote: C:\a b\ becomes
            // "C:\a b\\".
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }

        // Resolve the real CalvaLix binary relative to the install root. Squirrel installs
        // look like:  %LOCALAPPDATA%\CalvaLix\stub\CalvaLix.exe  with
        // %LOCALAPPDATA%\CalvaLix\stub\app-<version>\CalvaLix.exe.
        private static string Resolve(string installRoot)
        {
            // Most robust: ask the stub's own version and look up app-<version>.
            string fromStub = FromStubVersion(installRoot);
            if (fromStub != null) return fromStub;

            // Defensive fallback: pick the highest app-* folder whose exe exists.
            return HighestVersioned(installRoot);
        }

        private static string FromStubVersion(string root)
        {
            try
            {
                string stubExe = Path.Combine(root, AppExeName);
                if (!File.Exists(stubExe)) return null;
                // The FileVersion string is used verbatim as the folder suffix, e.g. "1.2.3" gives
                // app-1.2.3; any exception yields null so the fallback runs.
                string v = FileVersionInfo.GetVersionInfo(stubExe).FileVersion;
                if (string.IsNullOrEmpty(v)) return null;
                string candidate = Path.Combine(root, VersionedFolderPrefix + v, AppExeName);
                return File.Exists(candidate) ? candidate : null;
            }
            catch { return null; }
        }

        private static string HighestVersioned(string root)
        {
            try
            {
                // Folders whose suffix does not parse or that lack the exe are dropped; Version
                // compares numerically, so app-1.10.0 ranks above app-1.9.0, and no match yields
                // null.
                IEnumerable<Tuple<string, Version>> versions = Directory.GetDirectories(root, VersionedFolderPrefix + "*")
                    .Select(delegate(string dir) { return Tuple.Create(Path.Combine(dir, AppExeName), Parse(Path.GetFileName(dir))); })
                    .Where(delegate(Tuple<string, Version> x) { return x.Item2 != null && File.Exists(x.Item1); })
                    .OrderByDescending(delegate(Tuple<string, Version> x) { return x.Item2; });
                return versions.Select(delegate(Tuple<string, Version> x) { return x.Item1; }).FirstOrDefault();
            }
            catch { return null; }
        }

        private static Version Parse(string folderName)
        {
            if (string.IsNullOrEmpty(folderName) || !folderName.StartsWith(VersionedFolderPrefix)) return null;
            Version v;
            // Version.TryParse needs two to four numeric parts, so a folder such as app-1 or
            // app-beta is not considered.
            return Version.TryParse(folderName.Substring(VersionedFolderPrefix.Length), out v) ? v : null;
        }
    }
}
