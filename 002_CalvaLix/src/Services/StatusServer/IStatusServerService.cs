using System;

namespace CalvaLix.Services.StatusServer
{
    /// <summary>
    /// The password-protected status page on the local HTTP server.
    /// </summary>
    public interface IStatusServerService
    {
        event EventHandler StateChanged;

        bool IsRunning { get; }

        /// <summary>The page's address while it runs, else null.</summary>
        string Url { get; }

        void StartIfEnabled();

        void Stop();

        void ApplySettings();
    }
}
