namespace CalvaLix.Services.Notifications
{
    /// <summary>
    /// A channel that sends site status changes to the user. Each one subscribes to
    /// SiteStatusUpdated when the container builds it.
    /// </summary>
    public interface INotificationChannel
    {
    }
}
