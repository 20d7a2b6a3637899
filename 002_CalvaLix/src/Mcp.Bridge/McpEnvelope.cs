using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// Reading tool arguments and framing tool failures.
    /// </summary>
    public static class McpEnvelope
    {
        /// <summary>The argument as text; null when absent or null.</summary>
        public static string Str(JToken args, string key)
        {
            JToken value = (args as JObject)?[key];
            if (value == null || value.Type == JTokenType.Null) return null;
            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
        }

        /// <summary>The argument as a whole number, also from text; the fallback otherwise.</summary>
        public static int Int(JToken args, string key, int fallback)
        {
            JToken value = (args as JObject)?[key];
            if (value == null) return fallback;
            if (value.Type == JTokenType.Integer) return (int)value;
            if (value.Type == JTokenType.Float) return (int)(double)value;
            return int.TryParse(Str(args, key), out int parsed) ? parsed : fallback;
        }

        /// <summary>The argument as true or false, also from text; the fallback otherwise.</summary>
        public static bool Bool(JToken args, string key, bool fallback)
        {
            JToken value = (args as JObject)?[key];
            if (value == null) return fallback;
            if (value.Type == JTokenType.Boolean) return (bool)value;
            return bool.TryParse(Str(args, key), out bool parsed) ? parsed : fallback;
        }

        /// <summary>A tool's failure: {"ok": false, "error": {"code", "message"}}.</summary>
        public static JObject Fail(string code, string message)
        {
            return new JObject
            {
                ["ok"] = false,
                ["error"] = new JObject { ["code"] = code, ["message"] = message },
            };
        }
    }
}
