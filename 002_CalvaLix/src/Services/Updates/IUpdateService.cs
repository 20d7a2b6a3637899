using System.Threading.Tasks;

namespace CalvaLix.Services.Updates
{
    public interface IUpdateService
    {
        bool IsUpdateInProgress { get; }

        bool IsNewVersionApplied { get; }

        int Progress { get; }

        string NewUpdateVersion { get; }

        Task CheckForUpdates();

        Task Update();
    }
}
