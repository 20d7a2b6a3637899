/*
 * A message holding a version string, fixed at construction and exposed read-only.
 */
namespace CalvaLix.Requests.Notifications.Updates
{
    public class NewUpdateAvailable
    {
        public NewUpdateAvailable(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}
