using Newtonsoft.Json.Linq;
using CalvaLix.Services.HttpHandlers;

namespace CalvaLix.Misc
{
    internal static partial class CalvaLixStdioMode
    {
        /// <summary>The tool schemas when the app has not written its tools cache yet.</summary>
        internal static JArray FallbackTools()
        {
            return McpTools.Schemas;
        }
    }
}
