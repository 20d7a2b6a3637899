/*
 * Builds the list of clients shown to the user. Each factory method fills an McpClient with its
 * config location, detection paths, snippet, restart hint and steps, and Build then marks which
 * clients are present on disk and sorts them. File-writing clients end with Finish, which derives
 * the snippet, restart hint and steps from fields already set, so ConfigPath, ServerMapKey and
 * DisplayName must be assigned before it runs. ServerEntry is also used by McpConfigWriter, so the
 * entry written into a file matches the one inside the JSON snippet shown here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalvaLix.Common.Localization;

namespace CalvaLix.Misc.Mcp.Clients
{
    /// <summary>
    /// The AI clients CalvaLix knows how to connect, and where each keeps its MCP settings.
    /// </summary>
    internal static class McpClientCatalog
    {
        /// <summary>The name every client files the server under.</summary>
        public const string ServerName = "calvalix";

        /// <summary>
        /// Every call builds new client objects and probes the file system again, so IsInstalled
        /// reflects the moment of the call and no state is kept between calls.
        /// </summary>
        public static List<McpClient> Build()
        {
            var clients = new List<McpClient>
            {
                ClaudeDesktop(),
                ClaudeCode(),
                LmStudio(),
                VisualStudioCodePreview(),
                Antigravity(),
                Codex(),
                AgentBrowser(),
                WindsurfPreview()
            };

            foreach (var client in clients)
            {
                // A client counts as installed when any one of its detection paths exists as
                // either a file or a directory.
                client.IsInstalled = client.DetectionPaths.Any(HasAnyDir);
            }

            // Installed clients come first, because true sorts above false in descending order.
            // Ties fall back to lower Rank and then to the display name, ignoring case. For
            // example, an installed client with Rank 70 comes before an uninstalled one with Rank
            // 10.
            var ordered = clients
                .OrderByDescending(c => c.IsInstalled)
                .ThenBy(c => c.Rank)
                .ThenBy(c => c.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // The generic entry is added after sorting, so it always sits last. It is never
            // probed, so its IsInstalled stays false.
            ordered.Add(Generic());
            return ordered;
        }

        private static bool HasAnyDir(string path)
        {
            // An empty path counts as absent rather than being checked against anything.
            if (string.IsNullOrEmpty(path)) return false;
            try
            {
                return File.Exists(path) || Directory.Exists(path);
            }
            catch (Exception)
            {
                // Any exception from the existence checks counts as not found, so detection cannot
                // throw out of Build.
                return false;
            }
        }

        /// <summary>
        /// Connected by running a shell command, not by writing a file. The command appends --mcp-stdio
        /// only when the path is not the launcher, matching LaunchArguments.
        /// </summary>
        private static McpClient ClaudeCode()
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The executable path is wrapped in double quotes so that a path with spaces stays one
            // argument. Without the launcher, the command ends in -- "<path>" --mcp-stdio; with
            // it, the command ends in -- "<path>".
            var client = new McpClient
            {
                Id = "claude-code",
                Rank = 20,
                LogoKey = "ai",
                DisplayName = "Claude Code",
                SetupKind = McpSetupKind.RunCommand,
                HomeUrl = "https://claude.com/product/claude-code",
                CommandExecutable = "claude",
                Command = "claude mcp add --scope user " + ServerName + " -- \"" + McpClient.ExecutablePath +
                          "\"" + (McpClient.UsesLauncher ? string.Empty : " --mcp-stdio"),
                DetectionPaths =
                {
                    Path.Combine(profile, ".claude.json"),
                    Path.Combine(profile, ".claude")
                }
            };
            // This client connects by running a command, so Finish is not called and it gets no
            // steps or restart hint. The default-key JSON snippet is still set so there is text to
            // show.
            client.Snippet = StandardJson();
            return client;
        }

        /// <summary>
        /// Rank 10 is the lowest in the catalog, so this client sorts first among the installed
        /// ones.
        /// </summary>
        private static McpClient ClaudeDesktop()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The config file is itself a detection path, alongside two folders, so any one of the
            // three existing marks the client as installed.
            var configPath = Path.Combine(appData, "Claude", "claude_desktop_config.json");
            var client = new McpClient
            {
                Id = "claude-desktop",
                Rank = 10,
                LogoKey = "ai",
                DisplayName = "Claude Desktop",
                SetupKind = McpSetupKind.WriteConfig,
                ConfigPath = configPath,
                HomeUrl = "https://claude.ai/download",
                DetectionPaths =
                {
                    configPath,
                    Path.Combine(appData, "Claude"),
                    Path.Combine(local, "AnthropicClaude")
                }
            };
            Finish(client);
            return client;
        }

        private static McpClient VisualStudioCodePreview()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var configPath = Path.Combine(appData, "Code", "User", "mcp.json");

            // ServerMapKey is set in the initializer, before Finish runs, so the snippet uses
            // "servers" as its top-level key. Of the two detection paths, one is a folder and the
            // other an executable file, and HasAnyDir accepts either kind.
            var client = new McpClient
            {
                Id = "vscode",
                Rank = 60,
                LogoKey = "code",
                DisplayName = "Visual Studio Code",
                SetupKind = McpSetupKind.WriteConfig,
                ConfigPath = configPath,
                ServerMapKey = "servers",
                HomeUrl = "https://code.visualstudio.com",
                DetectionPaths =
                {
                    Path.Combine(appData, "Code", "User"),
                    Path.Combine(local, "Programs", "Microsoft VS Code", "Code.exe")
                }
            };
            Finish(client);
            return client;
        }

        private static McpClient Antigravity()
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var configPath = Path.Combine(profile, ".gemini", "antigravity", "mcp_config.json");

            // Rank 80 is the highest in the catalog, so among clients with the same installed
            // state this one sorts last.
            var client = new McpClient
            {
                Id = "antigravity",
                Rank = 80,
                LogoKey = "gemini",
                DisplayName = "Antigravity",
                SetupKind = McpSetupKind.WriteConfig,
                ConfigPath = configPath,
                HomeUrl = "https://antigravity.google",
                DetectionPaths =
                {
                    Path.Combine(profile, ".gemini", "antigravity"),
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Programs", "Antigravity", "Antigravity.exe")
                }
            };
            Finish(client);
            return client;
        }

        private static McpClient WindsurfPreview()
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var configPath = Path.Combine(profile, ".codeium", "windsurf", "mcp_config.json");

            // This client is FollowSteps and does not go through Finish, so its snippet, restart
            // hint and three steps are all set by hand here. The snippet uses the default
            // "mcpServers" key.
            var client = new McpClient
            {
                Id = "windsurf",
                Rank = 50,
                LogoKey = "wind",
                DisplayName = "Windsurf",
                SetupKind = McpSetupKind.FollowSteps,
                ConfigPath = configPath,
                HomeUrl = "https://windsurf.com",
                Snippet = StandardJson(),
                RestartHint = Loc.Get("McpRestartAfterWrite", "Windsurf")
            };
            // The detection paths are added after construction, which has the same effect as the
            // collection initializers used by the other factories.
            client.DetectionPaths.Add(Path.Combine(profile, ".codeium", "windsurf"));
            client.DetectionPaths.Add(Path.Combine(appData, "Windsurf"));

            client.Steps.Add(Loc.Get("McpStepOpen", configPath));
            client.Steps.Add(Loc.Get("McpStepPasteJson"));
            client.Steps.Add(Loc.Get("McpStepRestart", "Windsurf"));
            return client;
        }

        private static McpClient LmStudio()
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var configPath = Path.Combine(profile, ".lmstudio", "mcp.json");

            // Detection looks for either the settings folder or the installed executable, while
            // the config file itself is not required to exist.
            var client = new McpClient
            {
                Id = "lm-studio",
                Rank = 70,
                LogoKey = "message-square",
                DisplayName = "LM Studio",
                SetupKind = McpSetupKind.WriteConfig,
                ConfigPath = configPath,
                HomeUrl = "https://lmstudio.ai",
                DetectionPaths =
                {
                    Path.Combine(profile, ".lmstudio"),
                    Path.Combine(local, "Programs", "lm-studio", "LM Studio.exe")
                }
            };
            Finish(client);
            return client;
        }

        private static McpClient AgentBrowser()
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var configPath = Path.Combine(profile, ".agents", "mcp.json");

            // The only detection path is the config file itself, so this client shows as installed
            // only once that file exists.
            var client = new McpClient
            {
                Id = "agent-browser",
                Rank = 40,
                LogoKey = "globe",
                DisplayName = "Agent Browser",
                SetupKind = McpSetupKind.WriteConfig,
                ConfigPath = configPath,
                HomeUrl = "https://github.com/vercel-labs/agent-browser",
                DetectionPaths = { configPath }
            };
            Finish(client);
            return client;
        }

        private static McpClient Codex()
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var configPath = Path.Combine(profile, ".codex", "config.toml");

            // The config file is TOML, so the snippet comes from CodexToml instead of
            // StandardJson, and the second step asks the user to paste TOML rather than JSON.
            var client = new McpClient
            {
                Id = "codex",
                Rank = 30,
                LogoKey = "terminal",
                DisplayName = "Codex",
                SetupKind = McpSetupKind.FollowSteps,
                ConfigPath = configPath,
                HomeUrl = "https://openai.com/codex",
                Snippet = CodexToml(),
                RestartHint = Loc.Get("McpRestartAfterWrite", "Codex")
            };
            client.DetectionPaths.Add(Path.Combine(profile, ".codex"));
            client.DetectionPaths.Add(Path.Combine(local, "OpenAI", "Codex"));

            client.Steps.Add(Loc.Get("McpStepOpen", configPath));
            client.Steps.Add(Loc.Get("McpStepPasteToml"));
            client.Steps.Add(Loc.Get("McpStepRestart", "Codex"));
            return client;
        }

        private static McpClient Generic()
        {
            // Has no ConfigPath, HomeUrl, Rank or detection paths. Its first step uses the
            // find-config text in place of an open-this-file step, because there is no path to
            // name.
            var client = new McpClient
            {
                Id = "generic",
                DisplayName = Loc.Get("McpGenericClient"),
                SetupKind = McpSetupKind.FollowSteps,
                Snippet = StandardJson()
            };
            client.Steps.Add(Loc.Get("McpStepFindConfig"));
            client.Steps.Add(Loc.Get("McpStepPasteJson"));
            client.Steps.Add(Loc.Get("McpStepRestartGeneric"));
            return client;
        }

        private static void Finish(McpClient client)
        {
            // Finish appends rather than replaces, so running it twice on one client would list
            // the three steps twice. The snippet honours ServerMapKey, so a client keyed "servers"
            // gets {"servers": {...}} instead of {"mcpServers": {...}}.
            client.Snippet = StandardJson(client.ServerMapKey);
            client.RestartHint = Loc.Get("McpRestartAfterWrite", client.DisplayName);
            client.Steps.Add(Loc.Get("McpStepOpen", client.ConfigPath));
            client.Steps.Add(Loc.Get("McpStepPasteJson"));
            client.Steps.Add(Loc.Get("McpStepRestart", client.DisplayName));
        }

        /// <summary>The server entry every standard client shares.</summary>
        public static JObject ServerEntry() => new JObject
        {
            ["type"] = "stdio",
            ["command"] = McpClient.ExecutablePath,
            ["args"] = new JArray(McpClient.LaunchArguments)
        };

        /// <summary>
        /// For example, with the default key the output is {"mcpServers": {"calvalix":
        /// {"type":"stdio","command":"...","args":["--mcp-stdio"]}}}, with args empty under the
        /// launcher.
        /// </summary>
        public static string StandardJson(string serverMapKey = "mcpServers")
        {
            // The entry is nested under ServerName inside the map key. ExecutablePath is read when
            // this runs, so the text reflects the launcher state at build time.
            var root = new JObject
            {
                [serverMapKey] = new JObject
                {
                    [ServerName] = ServerEntry()
                }
            };
            return root.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>Codex reads TOML rather than JSON.</summary>
        public static string CodexToml()
        {
            var args = McpClient.LaunchArguments;
            // With no arguments the line reads args = []. Otherwise each argument is wrapped in
            // double quotes and the arguments are joined with ", ", so {"--mcp-stdio"} becomes
            // args = ["--mcp-stdio"].
            var argsLine = args.Length == 0
                ? "args = []"
                : "args = [" + string.Join(", ", args.Select(a => "\"" + a + "\"")) + "]";

            // The command uses single quotes, which TOML reads as a literal string, so backslashes
            // in a Windows path need no escaping.
            return "[mcp_servers." + ServerName + "]" + Environment.NewLine +
                   "command = '" + McpClient.ExecutablePath + "'" + Environment.NewLine +
                   argsLine;
        }
    }
}
