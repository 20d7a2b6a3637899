/*
 * Plain message types for adding a notification, opening a settings page by type, and showing the
 * dashboard.
 */
using CalvaLix.Models.Notifications;

namespace CalvaLix.Requests.Notifications.Shell
{
    public class NotificationAdded
    {
        public UserNotification Notification { get; set; }
    }

    public class ShowSettingsPageNotification
    {
        public System.Type Page { get; set; }
    }

    public class ShowDashboardNotification
    {
    }
}
