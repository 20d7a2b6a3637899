using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// MCP over stdio: each JSON-RPC line on stdin is forwarded to the running app's MCP API, found
    /// through the discovery file, and its answer written to stdout. When no app answers, the app
    /// is started once; until it is up, initialize and tools/list are answered here, from the tools
    /// cache or the fallback, and a tool call waits for it a while, then gets an error.
    /// </summary>
    public static class McpStdioProxy
    {
        public const int AppNotRunning = -32001;
        private static readonly TimeSpan LaunchWait = TimeSpan.FromSeconds(30);

        public class ProxyOptions
        {
            public string DataDir { get; set; }

            /// <summary>The app to start when none answers; null starts nothing.</summary>
            public string ExecutablePath { get; set; }

            public string LaunchArguments { get; set; }

            public string ServerName { get; set; }

            public string AppVersion { get; set; }

            /// <summary>The tool schemas when there is no tools cache.</summary>
            public Func<JArray> ToolsFallback { get; set; }
        }

        public static async Task Run(ProxyOptions options)
        {
            var session = new Session(options);
            string line;
            while ((line = await Console.In.ReadLineAsync().ConfigureAwait(false)) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                string answer = await session.Answer(line).ConfigureAwait(false);
                if (answer == null) continue;
                Console.Out.WriteLine(answer);
                Console.Out.Flush();
            }
        }

        private sealed class Session
        {
            private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
            private readonly ProxyOptions _options;
            private bool _launched;

            public Session(ProxyOptions options)
            {
                _options = options;
            }

            public async Task<string> Answer(string line)
            {
                var forwarded = await Forward(line).ConfigureAwait(false);
                if (forwarded.Answered) return forwarded.Body;

                JObject request;
                try
                {
                    request = JObject.Parse(line);
                }
                catch (JsonException)
                {
                    return McpRpc.Error(null, McpRpc.ParseError, "Parse error");
                }

                Launch();
                JToken id = request["id"];
                string method = request.Value<string>("method") ?? string.Empty;
                if (id == null || method.StartsWith("notifications/", StringComparison.Ordinal)) return null;

                switch (method)
                {
                    case "initialize":
                        return McpRpc.Response(id, McpRpc.Initialize(_options.ServerName, _options.AppVersion, request["params"]));
                    case "ping":
                        return McpRpc.Response(id, new JObject());
                    case "tools/list":
                        return McpRpc.Response(id, new JObject { ["tools"] = Tools() });
                    default:
                        // Anything else needs the app: wait for the one just started.
                        if (_options.ExecutablePath != null)
                        {
                            var deadline = DateTime.UtcNow + LaunchWait;
                            while (DateTime.UtcNow < deadline)
                            {
                                await Task.Delay(500).ConfigureAwait(false);
                                forwarded = await Forward(line).ConfigureAwait(false);
                                if (forwarded.Answered) return forwarded.Body;
                            }
                        }

                        return McpRpc.Error(id, AppNotRunning, "CalvaLix is not running. Start CalvaLix, then try again.");
                }
            }

            /// <summary>Sends the line to the app named in the discovery file; not answered when there is none or it does not answer.</summary>
            private async Task<(bool Answered, string Body)> Forward(string line)
            {
                JObject discovery;
                try
                {
                    discovery = JObject.Parse(File.ReadAllText(BridgeDiscovery.DiscoveryPath(_options.DataDir)));
                }
                catch (Exception)
                {
                    return (false, null);
                }

                try
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Post, discovery.Value<string>("url").TrimEnd('/') + "/rpc"))
                    {
                        request.Headers.Add("X-MCP-Token", discovery.Value<string>("token"));
                        request.Content = new StringContent(line, Encoding.UTF8, "application/json");
                        using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                        {
                            if (!response.IsSuccessStatusCode) return (false, null);
                            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return (true, string.IsNullOrWhiteSpace(body) ? null : body.Trim());
                        }
                    }
                }
                catch (Exception)
                {
                    return (false, null);
                }
            }

            private JArray Tools()
            {
                try
                {
                    string cache = BridgeDiscovery.ToolsCachePath(_options.DataDir);
                    if (File.Exists(cache)) return JArray.Parse(File.ReadAllText(cache));
                }
                catch (Exception)
                {
                    // A broken cache is ignored in favour of the fallback.
                }

                return _options.ToolsFallback?.Invoke() ?? new JArray();
            }

            private void Launch()
            {
                if (_launched || string.IsNullOrEmpty(_options.ExecutablePath)) return;
                _launched = true;
                try
                {
                    // Through the shell, so the app shares none of the protocol streams.
                    Process.Start(new ProcessStartInfo(_options.ExecutablePath, _options.LaunchArguments ?? string.Empty) { UseShellExecute = true });
                }
                catch (Exception)
                {
                    // The tool call that follows reports the app as not running.
                }
            }
        }
    }
}
