/*
 * Attached properties for menu items. IsSeparator and IsAccent only store flags, which
 * ButtonExtensions binds its cloned items to. CloseOnClick hooks a Button's Click so that pressing
 * it closes the ContextMenu containing that button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NeatView.Extent
{
    public class ContextMenuExtension
    {
        public static readonly DependencyProperty IsSeparatorProperty =
          DependencyProperty.RegisterAttached("IsSeparator", typeof(bool), typeof(ContextMenuExtension), new PropertyMetadata(false));
        public static bool GetIsSeparator(DependencyObject element) => (bool)element.GetValue(IsSeparatorProperty);
        public static void SetIsSeparator(DependencyObject element, bool value) => element.SetValue(IsSeparatorProperty, value);


        public static readonly DependencyProperty IsAccentProperty =
      DependencyProperty.RegisterAttached("IsAccent", typeof(bool), typeof(ContextMenuExtension), new PropertyMetadata(false));
        public static void SetIsAccent(DependencyObject element, bool value) => element.SetValue(IsAccentProperty, value);
        public static bool GetIsAccent(DependencyObject element) => (bool)element.GetValue(IsAccentProperty);

        public static readonly DependencyProperty CloseOnClickProperty =
          DependencyProperty.RegisterAttached("CloseOnClick", typeof(bool), typeof(ContextMenuExtension),
            new PropertyMetadata(false, OnCloseOnClickChanged));

        public static bool GetCloseOnClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(CloseOnClickProperty);
        }

        public static void SetCloseOnClick(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseOnClickProperty, value);
        }

        /// <summary>
        /// The callback runs only on a real change, so true and false alternate: each true adds one
        /// handler and the next false removes it. Elements that are not Buttons are ignored.
        /// </summary>
        private static void OnCloseOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Button button && (bool)e.NewValue)
            {
                button.Click += Button_Click;
            }
            else if (d is Button btn && !(bool)e.NewValue)
            {
                btn.Click -= Button_Click;
            }
        }

        /// <summary>
        /// Climbs upward from the button, taking the visual parent when there is one and otherwise
        /// the logical parent, which can link popup content back to its menu. The first ContextMenu
        /// found is closed; reaching the root without finding one does nothing.
        /// </summary>
        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            // Walk up to find the ContextMenu that owns this item
            DependencyObject current = sender as DependencyObject;

            while (current is not null)
            {
                if (current is ContextMenu cm)
                {
                    cm.IsOpen = false;
                    return;
                }

                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            }
        }
    }
}
