/*
 * Severity levels a notification carries, from information to error.
 */
namespace CalvaLix.Models.Notifications
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error,
    }
}
