/*
 * Starts the calvalix-mcp.exe launcher under mono from a copy placed in its own temporary root,
 * and checks how it finds and runs an installed app. The first test puts a shell script named
 * CalvaLix.exe in an app-1.0.0 folder. It then shows that the launcher starts it with --mcp-stdio,
 * passes stdin and stdout through, and returns the child's exit code. The second test leaves the
 * root empty and expects exit code 2 with a message on stderr.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CalvaLix.Tests
{
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own unique folder, so two runs never share an install root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "calvalix-launcher-" + Guid.NewGuid().ToString("N"));

        public LauncherTests()
        {
            Directory.CreateDirectory(root);
            // The launcher runs from this root, and the only install it can find is whatever the
            // test puts beside it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calvalix-mcp.exe"), Path.Combine(root, "calvalix-mcp.exe"));
        }

        public void Dispose()
        {
            // Errors while cleaning up are ignored so they cannot hide the test result.
            try { Directory.Delete(root, true); } catch { }
        }

        private int RunLauncher(string arguments, string stdin, out string stdout, out string stderr)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "calvalix-mcp.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var p = Process.Start(psi))
            {
                // stderr is read asynchronously before stdin is written and stdout is read to its
                // end. A full pipe on one stream then cannot stall the child while the other is
                // being drained.
                var err = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(stdin);
                // Closing stdin gives the child end of input, which lets the script's cat finish.
                p.StandardInput.Close();
                stdout = p.StandardOutput.ReadToEnd();
                stderr = err.Result;
                Assert.True(p.WaitForExit(30000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void StartsTheInstalledAppInStdioModeAndPipesItsStreams()
        {
            var appDir = Path.Combine(root, "app-1.0.0");
            Directory.CreateDirectory(appDir);
            var app = Path.Combine(appDir, "CalvaLix.exe");
            // The script prints each argument on its own line, copies stdin to stdout with cat,
            // and exits with 7.
            File.WriteAllText(app, "#!/bin/sh\nfor a in \"$@\"; do echo \"arg:$a\"; done\ncat\nexit 7\n");
            Process.Start("chmod", "+x \"" + app + "\"").WaitForExit();

            var code = RunLauncher("\"two words\" --mcp-stdio", "{\"jsonrpc\":\"2.0\"}\n", out var stdout, out _);

            Assert.Equal(7, code);
            // --mcp-stdio appears once and comes first, and "two words" stays a single argument.
            // The stdin line follows, and exit code 7 comes through unchanged.
            Assert.Equal("arg:--mcp-stdio\narg:two words\n{\"jsonrpc\":\"2.0\"}\n", stdout);
        }

        [Fact]
        public void EmptyInstallRootExitsWithTwo()
        {
            var code = RunLauncher("", "", out var stdout, out var stderr);

            Assert.Equal(2, code);
            Assert.Equal("", stdout);
            Assert.Contains("No installed CalvaLix found", stderr);
        }
    }
}
