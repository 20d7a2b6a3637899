using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// What the bridge needs of the app that hosts it.
    /// </summary>
    public interface IMcpHost
    {
        string DataDir { get; }

        string AppVersion { get; }

        string ServerName { get; }

        bool Enabled { get; }

        bool WriteEnabled { get; }

        bool AutomationEnabled { get; }

        Task<T> OnUi<T>(Func<Task<T>> work);

        void Log(string message, Exception ex = null);
    }

    /// <summary>
    /// The tools the bridge offers: their schemas for tools/list and their dispatch for tools/call.
    /// </summary>
    public interface IMcpToolSet
    {
        JArray Schemas { get; }

        Task<JObject> Invoke(string name, JToken arguments);
    }
}
