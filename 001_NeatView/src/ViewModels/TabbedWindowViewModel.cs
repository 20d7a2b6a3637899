/*
 * Base view model for the main tabbed window. It restores and saves window bounds, builds the
 * title from the selected tab, and can hide the window to the system tray instead of closing it.
 * OnMainWindowInit must run first to capture the window and hook Closing. A close request is
 * turned into hiding when CloseToTray is set and Close was not called. Once confirmed, it goes to
 * OnMainWindowClosing. Otherwise it is cancelled while ShouldCancelClosingAsync decides, and then
 * the window is closed again through the dispatcher. On close the bounds are stored and the tray
 * icon is disposed. Tab selection and language changes both refresh Title.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
    public abstract class TabbedWindowViewModel : ViewModelBase
    {
        private bool _closeNow;
        private bool _closeConfirmed;
        private DialogViewModel _currentTab;
        private TabbedWindow _window;

        public abstract BitmapFrame Icon { get; }

        public abstract System.Windows.Media.ImageSource TrayIcon { get; }

        public abstract System.Windows.Controls.ContextMenu TrayContextMenu { get; }

        public abstract BitmapImage Logo { get; }

        public abstract IEnumerable MainMenuItems { get; set; }

        public abstract string AppName { get; }

        protected TabbedWindowViewModel()
        {
            // Title depends on localized text, so it is re-raised before the subclass hook runs.
            NeatLoc.LanguageChanged += (_, __) =>
            {
                RaisePropertyChanged(() => Title);
                OnLanguageChanged();
            };
        }

        public ICommand LoadedCommand => new DelegateCommand<RoutedEventArgs>(OnMainWindowLoadedPr);

        public ICommand TabSelectedCommand => new DelegateCommand<DialogViewModel>(OnTabSelected);

        public ICommand ClosedCommand => new DelegateCommand(OnMainWindowClosedPr);

        public ICommand TrayItemDoubleClickCommand => new DelegateCommand(OnTrayIconDoubleClick);

        /// <summary>
        /// Null until OnMainWindowInit has stored the window.
        /// </summary>
        public ChromeTabControl TabControl => _window?.TabControl;

        public virtual double Width { get; set; }

        public virtual bool IsMaximized { get; set; }

        public virtual bool CloseToTray { get; set; }

        public virtual double Height { get; set; }

        public virtual double Left { get; set; }

        public virtual double Top { get; set; }

        /// <summary>
        /// A selected tab titled "Downloads" with AppName "App" gives "Downloads - App"; with no
        /// tab or a null tab title, only AppName is shown.
        /// </summary>
        public string Title => _currentTab?.Title == null ? AppName : _currentTab.Title + " - " + AppName;

        public TabbedWindow Window => _window;

        private void OnMainWindowLoadedPr(RoutedEventArgs obj)
        {
            OnMainWindowLoaded(obj);
        }

        private void OnMainWindowClosedPr()
        {
            // Bounds are saved only in the Normal state, so closing while maximized or minimized
            // keeps the previously stored values.
            if (_window.WindowState == WindowState.Normal)
            {
                Width = _window.Width;
                Height = _window.Height;
                Top = _window.Top;
                Left = _window.Left;
            }

            IsMaximized = _window.WindowState == WindowState.Maximized;

            // The tray icon is cleared, collapsed and disposed as part of closing the window.
            if (_window.TrayIcon != null)
            {
                _window.TrayIcon.Icon = null;
                _window.TrayIcon.Visibility = Visibility.Collapsed;
                _window.TrayIcon.Dispose();
            }

            OnMainWindowClosed();
        }

        public void Close()
        {
            // Makes the next Closing event bypass the tray behaviour, but confirmation still runs
            // unless it has already succeeded.
            _closeNow = true;
            Window.Close();
        }

        protected virtual System.Threading.Tasks.Task<bool> ShouldCancelClosingAsync()
        {
            return System.Threading.Tasks.Task.FromResult(false);
        }

        protected virtual void OnMainWindowClosing(System.ComponentModel.CancelEventArgs obj)
        {
        }

        protected virtual void OnMainWindowLoaded(RoutedEventArgs obj)
        {
        }

        protected virtual void OnMainWindowClosed()
        {
        }

        protected virtual void OnLanguageChanged()
        {
        }

        private void OnTrayIconDoubleClick()
        {
            // Toggles the application's MainWindow rather than the stored _window.
            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
            {
                HideWindow();
            }
            else
            {
                ShowWindow();
            }
        }

        internal void OnMainWindowInit(TabbedWindow mainWindow)
        {
            _window = mainWindow;

            if (IsMaximized)
            {
                _window.WindowState = WindowState.Maximized;
            }
            else
            {
                _window.WindowState = WindowState.Normal;
                // Stored bounds are applied as they are, with no check for zero values.
                _window.Width = Width;
                _window.Height = Height;
                _window.Left = Left;
                _window.Top = Top;
            }

            _window.Closing += WindowOnClosing;

            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.GotFocusEvent, new RoutedEventHandler(RemoveFocusVisual));
        }

        private void WindowOnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With CloseToTray, an ordinary close only hides the window; only Close sets _closeNow
            // and lets the request go on to confirmation.
            if (CloseToTray && !_closeNow)
            {
                e.Cancel = true;
                HideWindow();
            }
            else if (_closeConfirmed)
            {
                OnMainWindowClosing(e);
            }
            else
            {
                // Cancelled while confirmation runs. A positive result sets _closeConfirmed and
                // closes again, and that pass takes the middle branch.
                e.Cancel = true;
                CheckAndCloseAsync();
            }
        }

        private async System.Threading.Tasks.Task CheckAndCloseAsync()
        {
            try
            {
                var shouldCancel = await ShouldCancelClosingAsync();
                if (!shouldCancel)
                {
                    _closeConfirmed = true;
                    // Closing through the dispatcher runs the second Close on the UI thread,
                    // outside the Closing event that started the check.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        _window?.Close();
                    });
                }
            }
            catch
            {
                // On failure the flag is reset, so the window stays open and the next close asks
                // again.
                _closeConfirmed = false;
            }
        }

        private void RemoveFocusVisual(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.FocusVisualStyle != null)
            {
                fe.FocusVisualStyle = null;
            }
        }

        public void HideWindow()
        {
            var window = Application.Current.MainWindow;

            if (window == null)
                return;

            // Removes both the taskbar button and the window from view; ShowWindow reverses both.
            window.ShowInTaskbar = false;
            window.Visibility = Visibility.Collapsed;
        }

        public async void ShowWindow()
        {
            var wnd = Application.Current.MainWindow;

            if (wnd == null)
                return;

            wnd.ShowInTaskbar = true;
            wnd.Visibility = Visibility.Visible;
            wnd.Focus();
            wnd.Activate();
            wnd.BringIntoView();

            // A minimized window is restored after a 200 ms pause. Because the method is async
            // void, callers return before the restore happens.
            if (wnd.WindowState == WindowState.Minimized)
            {
                await System.Threading.Tasks.Task.Delay(200);
                wnd.WindowState = WindowState.Normal;
            }
        }

        private void OnTabSelected(DialogViewModel tab)
        {
            _currentTab = tab;
            // Title is computed from _currentTab, so it is re-raised on each selection.
            RaisePropertyChanged(() => Title);
        }
    }
}
