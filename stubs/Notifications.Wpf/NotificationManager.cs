// Stand-in for the Notifications.Wpf toast library (not served by any registry here), with only the
// members CalvaLix and NeatView call. It really shows the toast: a card with title and message in
// the named NotificationArea, or, without one, in a small topmost window at the bottom right of
// the work area, closed again with its last card; each card goes away after its expiration time.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using Notifications.Wpf.Controls;

namespace Notifications.Wpf
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error,
    }

    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType Type { get; set; }
    }

    public class NotificationManager
    {
        private static Window _window;
        private readonly Dispatcher _dispatcher;

        public NotificationManager(Dispatcher dispatcher = null)
        {
            _dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public void Show(object content, string areaName = "", TimeSpan? expirationTime = null)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                var area = NotificationArea.Find(areaName) ?? OwnArea();
                area.Add(content, expirationTime ?? TimeSpan.FromSeconds(5));
            }));
        }

        private static NotificationArea OwnArea()
        {
            if (_window == null)
            {
                var workArea = SystemParameters.WorkArea;
                var area = new NotificationArea { Position = NotificationPosition.BottomRight };
                // The window goes with its last toast, so it never keeps the app alive after Quit.
                ((INotifyCollectionChanged)area.Items).CollectionChanged += (_, _) =>
                    area.Dispatcher.BeginInvoke(new Action(() => { if (area.Items.Count == 0) _window?.Close(); }));
                _window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = null,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    SizeToContent = SizeToContent.Height,
                    Width = 360,
                    Content = area,
                };
                _window.SizeChanged += (_, _) =>
                {
                    _window.Left = workArea.Right - _window.ActualWidth;
                    _window.Top = workArea.Bottom - _window.ActualHeight;
                };
                _window.Closed += (_, _) => _window = null;
                _window.Show();
            }

            return (NotificationArea)_window.Content;
        }
    }
}
