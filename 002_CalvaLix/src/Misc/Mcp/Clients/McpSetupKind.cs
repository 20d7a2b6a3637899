namespace CalvaLix.Misc.Mcp.Clients
{
    /// <summary>How a client is connected to CalvaLix.</summary>
    public enum McpSetupKind
    {
        /// <summary>CalvaLix writes the server into the client's config file.</summary>
        WriteConfig,

        /// <summary>The user runs a shell command.</summary>
        RunCommand,

        /// <summary>The user follows the steps shown.</summary>
        FollowSteps,
    }

    /// <summary>What writing a client's config came to.</summary>
    internal enum McpWriteOutcome
    {
        Written,
        AlreadyConnected,
        Failed,
    }
}
