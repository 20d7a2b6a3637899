/*
 * Turns one JSON-RPC request line into its answer line: the text is parsed, the method is sent to
 * a built-in handler or to the tool set, and the result or error is wrapped in a JSON-RPC 2.0
 * envelope. Requests without an id, and any method under "notifications/", are still run but
 * return null instead of an answer. An exception from a handler is logged through the host and
 * becomes an internal-error response. The static helpers that build the initialize result, tool
 * results and envelopes are also called by the stdio proxy, so both produce the same shapes.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// Answers MCP's JSON-RPC requests (initialize, ping, tools/list, tools/call) from a tool set.
    /// Notifications get no answer.
    /// </summary>
    public class McpRpc
    {
        /// <summary>
        /// Sent in initialize only when the client names no version of its own.
        /// </summary>
        public const string ProtocolVersion = "2024-11-05";
        /// <summary>
        /// The standard JSON-RPC 2.0 error codes.
        /// </summary>
        public const int ParseError = -32700;
        public const int InvalidRequest = -32600;
        public const int MethodNotFound = -32601;
        public const int InternalError = -32603;

        private readonly IMcpHost _host;
        private readonly IMcpToolSet _tools;

        public McpRpc(IMcpHost host, IMcpToolSet tools)
        {
            _host = host;
            _tools = tools;
        }

        /// <summary>The answer to one request line, or null when none is owed.</summary>
        public async Task<string> Handle(string json)
        {
            JObject request;
            try
            {
                // Null text is parsed as empty and fails. A batch array or any other JSON that is
                // not an object also throws here and gets a parse error.
                request = JObject.Parse(json ?? string.Empty);
            }
            catch (JsonException)
            {
                // The id cannot be read from unparsable text, so the error carries a null id.
                return Error(null, ParseError, "Parse error");
            }

            JToken id = request["id"];
            string method = request.Value<string>("method");
            // A missing method is answered with Invalid Request even for a notification, because
            // this check comes before the notification test.
            if (string.IsNullOrEmpty(method))
                return Error(id, InvalidRequest, "Invalid Request");

            // A request without an id is a notification: it is handled but never answered.
            bool answer = id != null && !method.StartsWith("notifications/", StringComparison.Ordinal);
            // Methods under "notifications/" also stay unanswered, even when they carry an id.
            try
            {
                JToken result;
                switch (method)
                {
                    case "initialize":
                        result = Initialize(_host.ServerName, _host.AppVersion, request["params"]);
                        break;
                    case "ping":
                        result = new JObject();
                        break;
                    case "tools/list":
                        result = new JObject { ["tools"] = _tools.Schemas };
                        break;
                    case "tools/call":
                        JToken parameters = request["params"];
                        // Missing params give a null tool name. Missing arguments become an empty
                        // object, so tools always receive a JToken.
                        result = ToolResult(await _tools.Invoke(parameters?.Value<string>("name"), parameters?["arguments"] ?? new JObject()));
                        break;
                    default:
                        // An unknown method gets Method not found only when an answer is owed.
                        return answer ? Error(id, MethodNotFound, "Method not found: " + method) : null;
                }

                return answer ? Response(id, result) : null;
            }
            catch (Exception ex)
            {
                _host.Log("MCP request failed: " + method, ex);
                // The exception's message is sent to the client as the error text.
                return answer ? Error(id, InternalError, ex.Message) : null;
            }
        }

        /// <summary>The initialize result; the client's protocol version is kept when it names one.</summary>
        public static JObject Initialize(string serverName, string version, JToken parameters)
        {
            return new JObject
            {
                ["protocolVersion"] = parameters?.Value<string>("protocolVersion") ?? ProtocolVersion,
                ["capabilities"] = new JObject { ["tools"] = new JObject { ["listChanged"] = false } },
                ["serverInfo"] = new JObject { ["name"] = serverName, ["version"] = version },
            };
        }

        /// <summary>A tool's payload as MCP content; a payload with "ok": false is an error result.</summary>
        public static JObject ToolResult(JObject payload)
        {
            // isError is true only when "ok" is the boolean false. A missing "ok", a non-boolean
            // value or a null payload all leave it false.
            JToken ok = payload?["ok"];
            return new JObject
            {
                ["content"] = new JArray(new JObject { ["type"] = "text", ["text"] = payload?.ToString(Formatting.Indented) ?? "null" }),
                ["isError"] = ok != null && ok.Type == JTokenType.Boolean && !(bool)ok,
            };
        }

        public static string Response(JToken id, JToken result)
        {
            return new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result }.ToString(Formatting.None);
        }

        public static string Error(JToken id, int code, string message)
        {
            return new JObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = id ?? JValue.CreateNull(),
                ["error"] = new JObject { ["code"] = code, ["message"] = message },
            }.ToString(Formatting.None);
        }
    }
}
