/*
 * A message carrying an integer progress value, set once in the constructor and read-only
 * afterwards.
 */
namespace CalvaLix.Requests.Notifications.Updates
{
    public class AppUpdateProgressChangedNotification
    {
        public AppUpdateProgressChangedNotification(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; }
    }
}
