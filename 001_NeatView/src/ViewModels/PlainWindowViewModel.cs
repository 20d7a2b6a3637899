/*
 * Base view model for a single window. It applies the stored size, position and maximized state
 * when the window is initialised, and reads them back when the window closes. OnMainWindowInit
 * must run first, because it captures the window and hooks its Closing event, and the close
 * handlers use that stored reference. A close request is cancelled while ShouldCancelClosingAsync
 * is awaited. Once the close is allowed, the window is closed a second time and that pass reaches
 * OnMainWindowClosing. Subclasses supply the menu items and application name and override the
 * empty virtual hooks.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
    public abstract class PlainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by Close so the next Closing event skips the confirmation step.
        /// </summary>
        private bool _closeNow;
        /// <summary>
        /// Set once ShouldCancelClosingAsync allows the close, so the re-issued Close passes
        /// straight through WindowOnClosing.
        /// </summary>
        private bool _closeConfirmed;
        private PlainWindow _window;

        public abstract IEnumerable MainMenuItems { get; set; }

        public abstract string AppName { get; }

        protected PlainWindowViewModel()
        {
            // Subclasses react to language changes by overriding OnLanguageChanged.
            NeatLoc.LanguageChanged += (_, __) => OnLanguageChanged();
        }

        public virtual string Title => AppName;

        public virtual double Width { get; set; }

        public virtual double Height { get; set; }

        public virtual double Left { get; set; }

        public virtual double Top { get; set; }

        public virtual bool IsMaximized { get; set; }

        public ICommand LoadedCommand => new DelegateCommand<RoutedEventArgs>(OnMainWindowLoadedPr);

        public ICommand ClosedCommand => new DelegateCommand(OnMainWindowClosedPr);

        public PlainWindow Window => _window;

        internal void OnMainWindowInit(PlainWindow window)
        {
            _window = window;
            // A maximized window keeps its default size and position; only a normal window gets
            // the stored bounds.
            if (IsMaximized)
            {
                _window.WindowState = WindowState.Maximized;
            }
            else
            {
                _window.WindowState = WindowState.Normal;
                // A stored size of zero or less, such as an unset value of 0, leaves the window's
                // own size in place.
                if (Width > 0) _window.Width = Width;
                if (Height > 0) _window.Height = Height;
                // Position is applied only if at least one coordinate is positive, so a stored 0,0
                // keeps the default startup location. Manual is needed for Left and Top to take
                // effect.
                if (Left > 0 || Top > 0)
                {
                    _window.Left = Left;
                    _window.Top = Top;
                    _window.WindowStartupLocation = WindowStartupLocation.Manual;
                }
            }

            _window.Closing += WindowOnClosing;
            // The handler is registered for every FrameworkElement in the application, not just
            // this window, so any element that gains focus loses its focus visual style.
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.GotFocusEvent, new RoutedEventHandler(RemoveFocusVisual));
        }

        private void OnMainWindowLoadedPr(RoutedEventArgs obj)
        {
            OnMainWindowLoaded(obj);
        }

        private void OnMainWindowClosedPr()
        {
            // Bounds are saved only in the Normal state, so closing while maximized or minimized
            // keeps the previously stored size and position.
            if (_window.WindowState == WindowState.Normal)
            {
                Width = _window.Width;
                Height = _window.Height;
                Top = _window.Top;
                Left = _window.Left;
            }

            IsMaximized = _window.WindowState == WindowState.Maximized;
            OnMainWindowClosed();
        }

        private void WindowOnClosing(object sender, CancelEventArgs e)
        {
            // The first close is cancelled while confirmation runs, unless Close forces it. A
            // confirmed check calls Close again, which then reaches OnMainWindowClosing.
            if (_closeConfirmed || _closeNow)
            {
                OnMainWindowClosing(e);
            }
            else
            {
                // The handler returns at once because the confirmation is not awaited here.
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
                    // The second Close is sent through the dispatcher, so it runs on the UI thread
                    // outside the Closing event that started the check.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        _window?.Close();
                    });
                }
            }
            catch
            {
                // On failure the flag is reset, so the window stays open and the next close
                // attempt asks again.
                _closeConfirmed = false;
            }
        }

        public void Close()
        {
            // Skips ShouldCancelClosingAsync, but OnMainWindowClosing still runs.
            _closeNow = true;
            _window?.Close();
        }

        /// <summary>
        /// The default allows closing; an override returns true to keep the window open.
        /// </summary>
        protected virtual System.Threading.Tasks.Task<bool> ShouldCancelClosingAsync() => System.Threading.Tasks.Task.FromResult(false);

        protected virtual void OnMainWindowLoaded(RoutedEventArgs obj)
        {
        }

        protected virtual void OnMainWindowClosing(CancelEventArgs obj)
        {
        }

        protected virtual void OnMainWindowClosed()
        {
        }

        protected virtual void OnLanguageChanged()
        {
        }

        private void RemoveFocusVisual(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.FocusVisualStyle != null) fe.FocusVisualStyle = null;
        }
    }
}
