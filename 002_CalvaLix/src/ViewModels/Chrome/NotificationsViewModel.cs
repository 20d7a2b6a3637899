/*
 * Backs the notifications dropdown: every NotificationAdded message is appended to Items, and an
 * unread flag is set when one arrives while closed and cleared on opening. IsOpen drives
 * HandlePopupVisibility, which lazily creates a NotificationsPopup on the shared popup overlay and
 * shows or hides it with HideAll and the closing border. OnBuiltUp must run after TriggerService
 * is assigned, or nothing is subscribed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.Views;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Services;
using CalvaLix.Requests.Notifications.Shell;
using CalvaLix.Views.Chrome;

namespace CalvaLix.ViewModels.Chrome;

public class NotificationsViewModel : ViewModelBase, IBuildUpInitialize
{
    private readonly PopupOverlay _popupOverlay;
    private bool _hasUnreadNotifications;
    private bool _isOpen;
    private NotificationsPopup? _notificationsPopup;
    private ITriggerService? _triggerService;

    private readonly ObservableCollection<NotificationItemVm> _items;

    public NotificationsViewModel(PopupOverlay popupOverlay)
    {
        _popupOverlay = popupOverlay;
        _items = new ObservableCollection<NotificationItemVm>();
    }

    public ITriggerService? TriggerService
    {
        get => _triggerService;
        set => _triggerService = value;
    }

    public ObservableCollection<NotificationItemVm> Items => _items;

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            if (value == _isOpen)
                return;

            _isOpen = value;
            RaisePropertyChanged(nameof(IsOpen));

            HandlePopupVisibility();
        }
    }

    public bool HasUnreadNotifications
    {
        get => _hasUnreadNotifications;
        set
        {
            if (value == _hasUnreadNotifications)
                return;

            _hasUnreadNotifications = value;
            RaisePropertyChanged(nameof(HasUnreadNotifications));
        }
    }

    public void OnBuiltUp()
    {
        // Subscribes with this instance as the subscriber; if TriggerService is still null the
        // call is skipped and no notification is ever received.
        TriggerService?.Subscribe<NotificationAdded>(this, OnNotificationAdded);
    }

    private void OnNotificationAdded(NotificationAdded msg)
    {
        // A null message or a message without a notification is dropped.
        var notification = msg?.Notification;
        if (notification == null)
            return;

        // The add goes through GuiUtils.Invoke rather than directly to Items, since the collection
        // is bound to the popup's view; this class only ever adds to it.
        GuiUtils.Invoke(() => Items.Add(new NotificationItemVm(notification)), check: true);

        // Notifications arriving while the popup is open count as already read.
        if (!IsOpen)
            HasUnreadNotifications = true;
    }

    private void HandlePopupVisibility()
    {
        // The flag is cleared before the popup is created, so the very first opening clears it
        // too.
        if (IsOpen)
            HasUnreadNotifications = false;

        if (_notificationsPopup == null)
        {
            _notificationsPopup = new NotificationsPopup
            {
                Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 15, 110, 0),
                DataContext = this,
            };
            _popupOverlay.Add(_notificationsPopup);
            // Subscribed inside the creation branch, so only once per instance.
            _popupOverlay.ClosedAll += OpenClosedAll;
        }

        if (IsOpen)
        {
            _popupOverlay.HideAll(_notificationsPopup);
            _notificationsPopup.Visibility = Visibility.Visible;
            _popupOverlay.ShowClosingBorder();
        }
        else
        {
            _notificationsPopup.Visibility = Visibility.Hidden;
            _popupOverlay.HideClosingBorder();
        }
    }

    private void OpenClosedAll(object? sender, UIElement e)
    {
        // ClosedAll raised for this popup itself is ignored; any other element closes it through
        // IsOpen.
        if (e == _notificationsPopup)
            return;

        IsOpen = false;
    }
}
