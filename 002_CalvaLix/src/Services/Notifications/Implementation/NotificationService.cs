/*
 * Wraps a type, title and content into a UserNotification stamped with the local current time and
 * pushes it through the trigger service as a NotificationAdded event, returning the push task so
 * the caller can await it.
 */
using System;
using System.Threading.Tasks;
using CalvaLix.Common.Services;
using CalvaLix.Models.Notifications;
using CalvaLix.Requests.Notifications.Shell;

namespace CalvaLix.Services.Notifications.Implementation
{
    public class NotificationService : INotificationService
    {
        private readonly ITriggerService triggerService;

        public NotificationService(ITriggerService triggerService)
        {
            this.triggerService = triggerService;
        }

        public Task Add(NotificationType type, string title, string content)
        {
            return triggerService.Push(new NotificationAdded
            {
                Notification = new UserNotification
                {
                    Title = title,
                    Content = content,
                    Type = type,
                    Time = DateTime.Now
                }
            });
        }
    }
}
