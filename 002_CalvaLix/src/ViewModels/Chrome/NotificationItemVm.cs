/*
 * Wraps one UserNotification for display, passing its fields through read-only and formatting its
 * timestamp with ToShortTimeString, which follows the current culture.
 */
using System;
using GalaSoft.MvvmLight;
using CalvaLix.Models.Notifications;

namespace CalvaLix.ViewModels.Chrome;

public class NotificationItemVm : ViewModelBase
{
    private readonly UserNotification _notification;

    public NotificationItemVm(UserNotification notification)
    {
        _notification = notification;
    }

    public string Title => _notification.Title;

    public NotificationType Type => _notification.Type;

    public string Content => _notification.Content;

    public DateTime DateTime => _notification.Time;

    public string Time => DateTime.ToShortTimeString();
}
