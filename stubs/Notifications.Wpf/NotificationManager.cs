// Stand-in for the Notifications.Wpf toast library (not served by any registry here), with only the
// members CalvaLix and NeatView call. It really shows the toast: a card with title and message in
// the named NotificationArea, or, without one, in a small topmost window at the bottom right of
// the work area; each card goes away after its expiration time.
using System;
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
                    Content = new NotificationArea { Position = NotificationPosition.BottomRight },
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
