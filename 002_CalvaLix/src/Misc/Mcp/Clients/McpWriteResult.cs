/*
 * Carries a connect or disconnect outcome, its message and any backup path; Succeeded is false
 * only for Failed.
 */
namespace CalvaLix.Misc.Mcp.Clients
{
    internal class McpWriteResult
    {
        public McpWriteOutcome Outcome { get; set; }

        public string Message { get; set; }

        public string BackupPath { get; set; }

        public bool Succeeded => Outcome != McpWriteOutcome.Failed;
    }
}
