/*
 * Exposes McpTools' tool schemas and invocation through one shared IMcpToolSet object; the private
 * constructor leaves Instance as the only instance.
 */
using System.Threading.Tasks;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

namespace CalvaLix.Services.HttpHandlers;

internal class CalvaLixToolSet : IMcpToolSet
{
    private CalvaLixToolSet()
    {
    }

    public static readonly CalvaLixToolSet Instance = new();

    public JArray Schemas => McpTools.Schemas;

    public Task<JObject> Invoke(string name, JToken arguments)
    {
        return McpTools.Invoke(name, arguments);
    }
}
