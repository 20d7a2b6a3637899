/*
 * Serves MCP over the local HTTP server. GET /status and POST /tool/{name} both go through
 * InvokeToolRaw, which checks authorization, runs the named tool with a JSON object of arguments
 * and writes the result as indented JSON. POST /rpc checks authorization the same way, then hands
 * the raw body to a JSON-RPC dispatcher held in a static field shared by all instances.
 */
using System;
using System.Threading.Tasks;
using CalvaLix.Misc;

using RalroRel.HttpServer;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalvaLix.Services.HttpHandlers
{
    /// <summary>
    /// MCP endpoints on the local HTTP server. Tool routes delegate to the shared
    /// <see cref="McpTools"/> implementation; the /rpc route serves JSON-RPC requests
    /// through the Mcp.Bridge dispatcher.
    /// </summary>
    internal class McpHttpController : IHttpController
    {
        /// <summary>
        /// Built by Rpc() on first use and reused afterwards.
        /// </summary>
        static Mcp.Bridge.McpRpc _rpc;

        public McpHttpController() { }

        public string HttpRequestHandlerId => "f6296ed651e30c42";

        /// <summary>
        /// Builds the JSON-RPC dispatcher once, lazily.
        /// </summary>
        static Mcp.Bridge.McpRpc Rpc() => _rpc ?? (_rpc =
            new Mcp.Bridge.McpRpc(CalvaLixMcpHost.Instance, CalvaLixToolSet.Instance));
        
        public Task LogRequestError(Exception ex)
        {
            CalvaLixMcpHost.Log("McpHttpController: request error", ex);
            return Task.FromResult(0);
        }
        
        /// <summary>
        /// Runs the bridge_status tool with an empty argument object.
        /// </summary>
        [HttpMethod("GET", "/status")]
        public Task Status(HttpRequestArgs args) =>
            InvokeToolRaw(args, "bridge_status", new JObject());
        
        /// <summary>
        /// The route segment becomes the tool name, and the body becomes its arguments via
        /// ReadBody.
        /// </summary>
        [HttpMethod("POST", "/tool/{name}")]
        public Task InvokeTool(HttpRequestArgs args) =>
            InvokeToolRaw(args, args.Request.BoundVariables["name"], ReadBody(args));

        [HttpMethod("POST", "/rpc")]
        public async Task Rpc(HttpRequestArgs args)
        {
            if (!McpBridge.IsAuthorized(args))
            {
                McpBridge.Error(args, "unauthorized", null);
                return;
            }
            // A null reply from the dispatcher is written as an empty body that is still typed
            // application/json.
            args.Response.WriteString(await Rpc().Handle(args.Request.GetContentBody()) ?? string.Empty,
                "application/json");
        }

        static async Task InvokeToolRaw(HttpRequestArgs args, string name, JObject callArgs)
        {
            // Checked before the tool runs, so unauthorized callers never reach McpTools.
            if (!McpBridge.IsAuthorized(args))
            {
                McpBridge.Error(args, "unauthorized", null);
                return;
            }
            try
            {
                McpBridge.Json(args, (await McpTools.Invoke(name, callArgs))
                    .ToString(Formatting.Indented));
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the client sees only its message as
                // the error detail.
                CalvaLixMcpHost.Log("McpHttpController: tool failed: " + name, ex);
                McpBridge.Error(args, "internal error", ex.Message);
            }
        }

        /// <summary>Body as a JSON object; empty/invalid bodies become an empty object.</summary>
        static JObject ReadBody(HttpRequestArgs args)
        {
            try
            {
                string body = args.Request.GetContentBody();
                // Malformed JSON, or a top level that is not an object such as "[1]", makes Parse
                // throw, and the catch then returns an empty object.
                return string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            }
            catch (Exception) { return new JObject(); }
        }
    }
}
