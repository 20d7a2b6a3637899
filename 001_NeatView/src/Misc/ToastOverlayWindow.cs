using System.Windows;
using Notifications.Wpf.Controls;

namespace NeatView.Misc
{
    /// <summary>
    /// Borderless window hosting the <see cref="NotificationArea"/> that renders
    /// toasts. One instance is created lazily on demand, not at app startup.
    /// </summary>
    public class ToastOverlayWindow : Window
    {
        public const string AreaName = "GlobalToastArea";

        private static ToastOverlayWindow _instance;

        private ToastOverlayWindow()
        {
            WindowStyle = WindowStyle.None;
            // WPF allows transparency only with WindowStyle.None, and it must be set before the
            // window is shown.
            AllowsTransparency = true;
            Background = null;
            ShowInTaskbar = false;
            // Showing the overlay does not take focus from the app window.
            ShowActivated = false;
            Focusable = false;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            Title = "ToastOverlay";

            Content = new NotificationArea
            {
                Name = AreaName,
                Position = NotificationPosition.BottomRight,
                MaxItems = 4,
            };
        }

        /// <summary>
        /// Lazily instantiate and show the overlay window, stretch it across the
        /// primary work area and bring it to the top.
        /// Returns the area name so callers can use it directly.
        /// </summary>
        public static string Ensure()
        {
            if (_instance == null)
            {
                _instance = new ToastOverlayWindow();
                // Closing the window clears the instance, so the next Ensure builds a new one.
                _instance.Closed += delegate { _instance = null; };
                _instance.Show();
            }
            else if (!_instance.IsVisible)
            {
                _instance.Show();
            }

            // Covers the primary work area, so the bottom-right corner sits above the taskbar
            // rather than under it.
            var workArea = System.Windows.SystemParameters.WorkArea;
            _instance.Left = workArea.Left;
            _instance.Top = workArea.Top;
            _instance.Width = workArea.Width;
            _instance.Height = workArea.Height;

            // Re-assert topmost so the overlay comes above other topmost windows.
            _instance.Topmost = false;
            _instance.Topmost = true;

            // Forces layout so the named area is in the visual tree before callers send toasts to
            // it by name.
            _instance.UpdateLayout();
            return AreaName;
        }
    }
}
