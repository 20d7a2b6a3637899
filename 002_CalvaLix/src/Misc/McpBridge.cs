/*
 * Connects the app's HTTP server to the MCP bridge. One BridgeDiscovery built on CalvaLixMcpHost
 * supplies the token, writes the discovery file and tools cache, and checks request tokens, while
 * Json and Error shape the responses.
 */
using Mcp.Bridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalroRel.HttpServer;
using System;
using System.Linq;

namespace CalvaLix.Misc
{
    /// <summary>
    ///     MCP bridge wiring: the discovery identity plus the auth/response helpers around
    ///     <see cref="BridgeDiscovery" />.
    /// </summary>
    internal static class McpBridge
    {
        private const string AppLabel = "CalvaLix";

        /// <summary>
        /// Created on first use and then reused, so Token, IsAuthorized and the discovery file all
        /// work with the same instance.
        /// </summary>
        private static BridgeDiscovery discovery;
        private static BridgeDiscovery Discovery() =>
            discovery ?? (discovery = new BridgeDiscovery(CalvaLixMcpHost.Instance));

        public static string Token => Discovery().Token;

        /// <summary>
        /// Where the MCP API answers: the server's URL and the controller's route; JSON-RPC is
        /// under "/rpc".
        /// </summary>
        public static string ApiUrl => HttpServer.Url + "/" + new CalvaLix.Services.HttpHandlers.McpHttpController().HttpRequestHandlerId;

        /// <summary>
        /// Installs the launcher only when MCP is enabled, but always rewrites the discovery file
        /// and the tools cache; port 0 is written when the server reports none.
        /// </summary>
        public static void Advertise()
        {
            if (CalvaLixMcpHost.Enabled)
                McpLauncher.EnsureInstalled();

            Discovery().WriteDiscoveryFile(HttpServer.Port ?? 0, ApiUrl, AppLabel);
            Discovery().WriteToolsCache(CalvaLix.Services.HttpHandlers.CalvaLixToolSet.Instance);
        }

        public static void DeleteDiscoveryFile() => Discovery().DeleteDiscoveryFile();

        public static void RotateToken()
        {
            // Advertise runs after the rotation so both files are rewritten once the token has
            // changed.
            Discovery().RotateToken();
            Advertise();
        }

        public static bool IsAuthorized(HttpRequestArgs requestArgs)
        {
            // The header name is lowercased before comparing, so X-MCP-Token in any case matches;
            // a missing header is refused without consulting the discovery.
            var header = requestArgs.Request.Headers
                .FirstOrDefault(h => h.Name.ToLower().Equals("x-mcp-token"));

            return header != null && Discovery().IsAuthorized(header.Value);
        }

        public static void Json(HttpRequestArgs requestArgs, object body)
        {
            // A string body is treated as JSON that is already serialized and is written
            // unchanged; any other object is serialized with indentation.
            var json = body is string raw ? raw :
                JsonConvert.SerializeObject(body, Formatting.Indented);

            requestArgs.Response.WriteString(json, "application/json");
        }

        public static void Error(HttpRequestArgs requestArgs, string code, string message = null)
        {
            Json(requestArgs, McpEnvelope.Fail(code, message).ToString(Formatting.Indented));
        }
    }
}
