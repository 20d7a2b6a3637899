/*
 * Tests the app's HTTP server, where the status API sits behind a password and the MCP controller
 * behind a token. Raw request parsing on sockets is tested as well. The server tests share one
 * ServerFixture, so any state they change is put back before they return. McpStdioTests run the
 * stdio proxy on swapped console streams. Without a discovery file the proxy answers on its own,
 * and with one it forwards to the app it names. The last test connects and disconnects a client
 * config file through the config writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Autofac;
using CalvaLix.Common.Helpers;
using CalvaLix.Misc;
using CalvaLix.Misc.Mcp.Clients;
using CalvaLix.Models.Settings;
using CalvaLix.Models.Sites;
using CalvaLix.Services.HttpHandlers;
using CalvaLix.Services.Monitoring;
using CalvaLix.Services.Monitoring.Implementation;
using CalvaLix.Services.StatusServer.Implementation;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;
using RalroRel.HttpServer;
using Xunit;

namespace CalvaLix.Tests
{
    /// <summary>
    /// The app's HTTP server on 127.0.0.1 with its status page and MCP controllers, started once for
    /// the process as App starts it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Environment.SetEnvironmentVariable("CALVALIX_HTTP_ADDRESS", "127.0.0.1");
            Environment.SetEnvironmentVariable("CALVALIX_MCP_ENABLED", "1");
            App = new TempApp();
            // The fixture seeds one paused site, site-1, which the status API and MCP tool tests
            // expect to see.
            App.Storage.GetDatabase(CalvaLix.Constants.DatabaseName).GetCollection<Site>(CalvaLix.Constants.SitesCollectionName)
                .Insert(new Site { Id = "site-1", Name = "Shop", Url = "http://127.0.0.1:1/", IsPaused = true });
            Sites = new MonitoringService(App.Storage, App.Triggers);
            var builder = new ContainerBuilder();
            builder.RegisterInstance<ISitesService>(Sites);
            // The MCP tools look the sites service up through this container, which is how
            // list_sites returns site-1.
            ContainerService.Set(builder.Build());
            // The password and the enabled flag are set before StartIfEnabled reads them.
            App.Settings.GetSettings<SettingsHttpServer>().Password = "pw";
            App.Settings.GetSettings<SettingsHttpServer>().Enabled = true;

            // The MCP controller is registered before the server starts.
            HttpServer.AddHandler(new McpHttpController());
            HttpServer.Start();
            StatusPage = new StatusServerService(App.Settings, Sites);
            StatusPage.StartIfEnabled();
        }

        public TempApp App { get; }

        public StatusServerService StatusPage { get; }

        public MonitoringService Sites { get; }

        public HttpClient Http { get; } = new HttpClient();

        public void Dispose()
        {
            // The server is stopped before the sites service and the temporary app it uses are
            // disposed.
            HttpServer.Stop();
            Sites.Dispose();
            App.Dispose();
        }
    }

    public class HttpServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The path prefix under which the MCP controller answers. The stdio test uses the same
        /// prefix for its fake app.
        /// </summary>
        private const string McpRoute = "/f6296ed651e30c42";
        private readonly ServerFixture _server;

        public HttpServerTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Blocks on the result. The token and range headers are added only when they are given.
        /// </summary>
        private HttpResponseMessage Send(HttpMethod method, string path, string body = null, string token = null, string range = null)
        {
            var request = new HttpRequestMessage(method, HttpServer.Url + path);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            if (token != null) request.Headers.Add("X-MCP-Token", token);
            if (range != null) request.Headers.Add("Range", range);
            return _server.Http.SendAsync(request).Result;
        }

        [Fact]
        public void StatusApiNeedsThePasswordAndServesRanges()
        {
            Assert.StartsWith("http://127.0.0.1:", HttpServer.Url);
            var refused = Send(HttpMethod.Get, "/status/api/sites");
            // With no password the body is exactly this JSON error.
            Assert.Equal("{\"error\":\"Unauthorized\"}", refused.Content.ReadAsStringAsync().Result);

            var sites = JObject.Parse(Send(HttpMethod.Get, "/status/api/sites?password=pw").Content.ReadAsStringAsync().Result);
            Assert.Equal("Shop", (string)sites["sites"][0]["name"]);
            Assert.True((bool)sites["sites"][0]["paused"]);

            // The range 0-9 gives 206 and the first 10 bytes of the JSON, which are {"generate.
            var part = Send(HttpMethod.Get, "/status/api/sites?password=pw", range: "bytes=0-9");
            Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
            Assert.Equal("{\"generate", part.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RequestLinesAreParsedOrTheConnectionClosed()
        {
            using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", HttpServer.Port.Value))
            {
                // Sends only a blank line with no request line. The server closes the connection
                // without writing anything, so ReadToEnd returns an empty string.
                client.GetStream().Write(new byte[] { 13, 10, 13, 10 }, 0, 4);
                // The receive timeout makes the test fail instead of hanging if the server keeps
                // the socket open.
                client.ReceiveTimeout = 10000;
                Assert.Equal("", new StreamReader(client.GetStream()).ReadToEnd());
            }

            // Port 0 lets the system pick a free port. The accepted socket is handed straight to
            // HttpRequest, with the server left out.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using var client = new System.Net.Sockets.TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                var head = Encoding.ASCII.GetBytes("GET /status?password=pw HTTP/1.1\r\n\r\n");
                client.GetStream().Write(head, 0, head.Length);
                // Parsing "/status?password=pw" gives the controller "status" and a query variable
                // password=pw.
                var request = new HttpRequest(listener.AcceptTcpClient());
                Assert.Equal("status", request.Controller);
                Assert.Equal("pw", request.QueryVariables["password"]);
                request.Close();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void McpRoutesNeedTheTokenAndServeTheToolSet()
        {
            // Without the token the RPC is refused with the error code "unauthorized".
            var refused = JObject.Parse(Send(HttpMethod.Post, McpRoute + "/rpc", "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"tools/list\"}").Content.ReadAsStringAsync().Result);
            Assert.Equal("unauthorized", (string)refused["error"]["code"]);

            var list = JObject.Parse(Send(HttpMethod.Post, McpRoute + "/rpc", "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"tools/list\"}", McpBridge.Token).Content.ReadAsStringAsync().Result);
            var names = list["result"]["tools"].Select(t => (string)t["name"]).ToList();
            // The tool set has 12 entries, the same count the stdio proxy reports without the app.
            Assert.Equal(12, names.Count);
            Assert.Contains("check_site_now", names);

            // The /tool/ route calls one tool directly with a JSON body, with no RPC envelope
            // around it.
            var tool = JObject.Parse(Send(HttpMethod.Post, McpRoute + "/tool/list_sites", "{}", McpBridge.Token).Content.ReadAsStringAsync().Result);
            Assert.Equal("site-1", (string)tool["sites"][0]["site_id"]);

            var call = JObject.Parse(Send(HttpMethod.Post, McpRoute + "/rpc",
                "{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"tools/call\",\"params\":{\"name\":\"pause_site\",\"arguments\":{\"site_id\":\"site-1\",\"paused\":false}}}", McpBridge.Token)
                .Content.ReadAsStringAsync().Result);
            // Unpausing through tools/call succeeds and changes the shared sites service.
            Assert.False((bool)call["result"]["isError"]);
            Assert.False(_server.Sites.GetAll().Single().IsPaused);
            // Pauses site-1 again because the fixture, and so the paused state, is shared by every
            // test in this class.
            _server.Sites.TogglePause("site-1");
        }

        [Fact]
        public void McpApiTakesLowerCaseHeadersAndOutlivesTheStatusPage()
        {
            var settings = _server.App.Settings.GetSettings<SettingsHttpServer>();
            // Disabling the status page and applying the settings makes status requests fail with
            // an exception, while MCP keeps answering on the same port.
            settings.Enabled = false;
            _server.StatusPage.ApplySettings();
            try
            {
                Assert.ThrowsAny<Exception>(() => Send(HttpMethod.Get, "/status/api/sites?password=pw").Content.ReadAsStringAsync().Result);
                var status = JObject.Parse(Send(HttpMethod.Get, McpRoute + "/status", token: McpBridge.Token).Content.ReadAsStringAsync().Result);
                Assert.True((bool)status["ok"]);
                Assert.Equal(1, (int)status["sites"]);

                var body = "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"tools/list\"}";
                using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", HttpServer.Port.Value))
                {
                    // Header names are all lowercase here, and the request is still accepted with
                    // its token, so header lookup does not depend on case.
                    var head = "POST " + McpRoute + "/rpc HTTP/1.1\r\nhost: 127.0.0.1\r\ncontent-type: application/json\r\nx-mcp-token: " + McpBridge.Token +
                               "\r\ncontent-length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
                    var bytes = Encoding.UTF8.GetBytes(head);
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    client.ReceiveTimeout = 10000;
                    Assert.Contains("check_site_now", new StreamReader(client.GetStream()).ReadToEnd());
                }
            }
            finally
            {
                // The status page is turned back on in finally, and the last assertion checks that
                // it serves the site list again.
                settings.Enabled = true;
                _server.StatusPage.ApplySettings();
            }
            Assert.Contains("Shop", Send(HttpMethod.Get, "/status/api/sites?password=pw").Content.ReadAsStringAsync().Result);
        }
    }

    public class McpStdioTests : IDisposable
    {
        private readonly TempApp _app = new TempApp();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Swaps the process-wide console streams for in-memory ones and restores them in finally.
        /// Each request is one line, and the answers are split back into non-empty lines.
        /// </summary>
        private string[] RunProxy(params string[] lines)
        {
            var output = new StringWriter();
            var input = Console.In;
            var stdout = Console.Out;
            // The trailing newline ends the last request so the proxy reads it, and the end of the
            // reader then stops the proxy.
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            Console.SetOut(output);
            try
            {
                McpStdioProxy.Run(new McpStdioProxy.ProxyOptions
                {
                    DataDir = _app.DataDir,
                    ServerName = "calvalix-mcp",
                    AppVersion = "1.2.3",
                    ToolsFallback = CalvaLixStdioMode.FallbackTools,
                }).Wait(TimeSpan.FromSeconds(30));
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(stdout);
            }

            return output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void WithoutTheAppItAnswersItselfAndRefusesToolCalls()
        {
            var answers = RunProxy(
                "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{\"protocolVersion\":\"2025-03-26\"}}",
                "{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}",
                "{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"tools/list\"}",
                "{\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"tools/call\",\"params\":{\"name\":\"list_sites\"}}").Select(JObject.Parse).ToList();

            // Four lines go in but only three answers come back, because the notification has no
            // id and gets no reply.
            Assert.Equal(3, answers.Count);
            Assert.Equal("calvalix-mcp", (string)answers[0]["result"]["serverInfo"]["name"]);
            Assert.Equal("2025-03-26", (string)answers[0]["result"]["protocolVersion"]);
            Assert.Equal(12, answers[1]["result"]["tools"].Count());
            Assert.Equal(3, (int)answers[2]["id"]);
            // With no app to forward to, the tool call is refused with the AppNotRunning code and
            // a "not running" message, and it keeps its id 3.
            Assert.Equal(McpStdioProxy.AppNotRunning, (int)answers[2]["error"]["code"]);
            Assert.Contains("not running", (string)answers[2]["error"]["message"]);
        }

        [Fact]
        public void DataFolderComesInBothArgumentForms()
        {
            // Both the --data=value form and the separate-value form work, and the surrounding
            // quotes are removed.
            Assert.Equal("/tmp/a b", CalvaLixStdioMode.DataDirOverride(new[] { "--mcp-stdio", "--data=\"/tmp/a b\"" }));
            Assert.Equal("/tmp/c", CalvaLixStdioMode.DataDirOverride(new[] { "--mcp-stdio", "--data", "/tmp/c" }));
            // --data with nothing after it gives null.
            Assert.Null(CalvaLixStdioMode.DataDirOverride(new[] { "--mcp-stdio", "--data" }));
        }

        [Fact]
        public void WithADiscoveryFileItForwardsToTheApp()
        {
            string received = null;
            using var app = new LocalHttp(context =>
            {
                received = context.Request.Url.AbsolutePath + " " + context.Request.Headers["X-MCP-Token"] + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                var answer = Encoding.UTF8.GetBytes("{\"jsonrpc\":\"2.0\",\"id\":7,\"result\":{\"from\":\"app\"}}");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            });
            var discovery = new BridgeDiscovery(CalvaLixMcpHost.Instance);
            // The discovery file records the fake app's port, its base URL with the MCP prefix,
            // and a token that the proxy must send.
            discovery.WriteDiscoveryFile(app.Port, app.Url + "f6296ed651e30c42", "CalvaLix");

            var answers = RunProxy("{\"jsonrpc\":\"2.0\",\"id\":7,\"method\":\"tools/call\",\"params\":{\"name\":\"list_sites\"}}");

            Assert.Equal(new[] { "{\"jsonrpc\":\"2.0\",\"id\":7,\"result\":{\"from\":\"app\"}}" }, answers);
            // The proxy posts the line unchanged to the prefix's /rpc path with the discovery
            // token, and passes the app's reply back as it is.
            Assert.Equal("/f6296ed651e30c42/rpc " + discovery.Token + " {\"jsonrpc\":\"2.0\",\"id\":7,\"method\":\"tools/call\",\"params\":{\"name\":\"list_sites\"}}", received);
        }

        [Fact]
        public void ConfigWriterConnectsSeesAndDisconnectsKeepingOtherEntries()
        {
            var client = McpClientCatalog.Build().First(c => c.Id == "vscode");
            // The config path is pointed inside the temporary data folder so that no real client
            // config is touched.
            client.ConfigPath = Path.Combine(_app.DataDir, "Code", "User", "mcp.json");
            Directory.CreateDirectory(Path.GetDirectoryName(client.ConfigPath));
            // The existing file already holds another server and an unrelated top-level key, and
            // both must survive.
            File.WriteAllText(client.ConfigPath, "{\"servers\":{\"other\":{\"type\":\"stdio\",\"command\":\"other\"}},\"theme\":\"dark\"}");

            Assert.False(McpConfigWriter.IsConnected(client));
            Assert.True(McpConfigWriter.Connect(client).Succeeded);
            Assert.True(McpConfigWriter.IsConnected(client));
            var written = JObject.Parse(File.ReadAllText(client.ConfigPath));
            // Connecting adds a calvalix server entry whose first argument is --mcp-stdio.
            Assert.Equal("--mcp-stdio", (string)written["servers"]["calvalix"]["args"][0]);
            Assert.Equal("other", (string)written["servers"]["other"]["command"]);

            Assert.True(McpConfigWriter.Disconnect(client).Succeeded);
            Assert.False(McpConfigWriter.IsConnected(client));
            // After disconnecting, the unrelated key and the other server are still in the file.
            var left = JObject.Parse(File.ReadAllText(client.ConfigPath));
            Assert.Equal("dark", (string)left["theme"]);
            Assert.NotNull(left["servers"]["other"]);
        }
    }
}
