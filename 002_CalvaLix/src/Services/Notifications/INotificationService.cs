using System.Threading.Tasks;
using CalvaLix.Models.Notifications;

namespace CalvaLix.Services.Notifications
{
    /// <summary>
    /// The in-app notification list.
    /// </summary>
    public interface INotificationService
    {
        Task Add(NotificationType type, string title, string content);
    }
}
