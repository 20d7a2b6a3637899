/*
 * Turns two left-button presses within 500 ms on an element into a run of that element's
 * MouseDoubleClickCommand. It does this by hooking PreviewMouseLeftButtonDown while a command is
 * attached. The time of the last press is a single static field shared by all elements that use
 * this property.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace NeatView.Extent
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    public static class GridExtensions
    {
        /// <summary>
        /// Starts at DateTime's default value, so the first press after startup can never complete
        /// a double click.
        /// </summary>
        private static DateTime _lastClickTime;
        private const int DoubleClickMilliseconds = 500;

        public static readonly DependencyProperty MouseDoubleClickCommandProperty =
            DependencyProperty.RegisterAttached(
                "MouseDoubleClickCommand",
                typeof(ICommand),
                typeof(GridExtensions),
                new PropertyMetadata(null, OnMouseDoubleClickCommandChanged));

        public static ICommand GetMouseDoubleClickCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MouseDoubleClickCommandProperty);
        }

        public static void SetMouseDoubleClickCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MouseDoubleClickCommandProperty, value);
        }

        private static void OnMouseDoubleClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                // Only the first command subscribes; a change to another command keeps the one handler.
                if (e.NewValue != null && e.OldValue == null)
                {
                    // Preview handlers run as the event tunnels down, so the press is seen even if
                    // a child handles the bubbling event.
                    element.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
                }
                else if (e.NewValue == null)
                {
                    // Clearing the command unsubscribes the handler, so a later non-null value
                    // (with a null old value) subscribes again.
                    element.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
                }
            }
        }

        /// <summary>
        /// For example, presses at 0 ms and 400 ms run the command. A third press at 700 ms also
        /// runs it, because the time is updated on every press rather than reset after a match.
        /// </summary>
        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var now = DateTime.Now;
            if ((now - _lastClickTime).TotalMilliseconds <= DoubleClickMilliseconds)
            {
                if (sender is UIElement element)
                {
                    var command = GetMouseDoubleClickCommand(element);
                    // The command receives null for both CanExecute and Execute; no parameter is
                    // passed.
                    if (command != null && command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                }
            }
            _lastClickTime = now;
        }
    }
}
