/*
 * A message carrying a version string, set once through the constructor and never changed.
 */
namespace CalvaLix.Requests.Notifications.Updates
{
    public class AppUpdatedNotification
    {
        public AppUpdatedNotification(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}
