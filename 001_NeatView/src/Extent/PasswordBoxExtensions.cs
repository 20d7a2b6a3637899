/*
 * Press-and-hold password reveal for a Button placed inside a PasswordBox. Setting
 * IsPasswordRevealButton to true hooks the button's preview mouse down and up and its lost-capture
 * event. Pressing copies the password into a named TextBlock over the hidden content host and
 * captures the mouse. Releasing the button, or losing capture, restores the host and removes that
 * TextBlock. Both directions locate the PasswordBox from the button, then the template parts
 * PART_ContentGrid and PART_ContentHost.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.Extent
{
    public static class PasswordBoxExtensions
    {
        /// <summary>
        /// パスワード表示ボタンか
        /// </summary>
        public static readonly DependencyProperty IsPasswordRevealButtonProperty =
            DependencyProperty.RegisterAttached("IsPasswordRevealButton", typeof(bool), typeof(PasswordBoxExtensions), new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// パスワード表示ボタンか
        /// </summary>
        public static void SetIsPasswordRevealButton(DependencyObject element, bool value) =>
            element.SetValue(IsPasswordRevealButtonProperty, value);

        public static bool GetIsPasswordRevealButton(DependencyObject element) =>
            (bool)element.GetValue(IsPasswordRevealButtonProperty);

        /// <summary>
        /// MouseDown, MouseUp時の動作のバインド
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only Buttons get the reveal behaviour. The handlers are removed first, so a change
            // never adds them twice, and false leaves them off.
            if (!(d is Button b)) return;

            b.PreviewMouseDown -= MouseDown;
            b.PreviewMouseUp -= MouseUp;
            b.LostMouseCapture -= OnLostCapture;
            if (!(bool)e.NewValue) return;

            b.PreviewMouseDown += MouseDown;
            b.PreviewMouseUp += MouseUp;
            b.LostMouseCapture += OnLostCapture;
       }

        /// <summary>
        /// パスワード非表示
        /// LostMouseCapture時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnLostCapture(object sender, MouseEventArgs e)
        {
            // Losing capture without a mouse-up still hides the text, so the password does not
            // stay revealed.
            if (!(sender is Button b)) return;

            HidePassword(b);
       }

        /// <summary>
        /// パスワード表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void MouseDown(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b)) return;

            // Capturing after showing makes the mouse-up arrive at this button even if the pointer
            // has left it.
            ShowPassword(b);
            b?.CaptureMouse();
        }

        /// <summary>
        /// パスワード非表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void MouseUp(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b)) return;

            // HidePassword copes with running twice, here and from the lost-capture handler,
            // because it only removes a TextBlock that is still present.
            b.ReleaseMouseCapture();
            HidePassword(b);
        }

        /// <summary>
        /// パスワード表示
        /// </summary>
        /// <param name="b"></param>
        private static void ShowPassword(Button b)
        {
            PasswordBox passwordBox = GuiUtils.FindParent<PasswordBox>(b);

            // テキストが空ならTextBlockを追加しない。
            if (string.IsNullOrEmpty(passwordBox.Password)) return;

            // The template must contain a Grid named PART_ContentGrid holding a ScrollViewer named
            // PART_ContentHost; otherwise nothing is revealed.
            if (!(passwordBox.Template.FindName("PART_ContentGrid", passwordBox) is Grid grid)) return;
            if (!(grid.FindName("PART_ContentHost") is ScrollViewer contentHost)) return;

            // Hidden rather than Collapsed keeps the host's layout space, so the box does not
            // change size while the text is shown.
            contentHost.Visibility = Visibility.Hidden;

            // The TextBlock copies the host's alignment, margin and padding to sit where the
            // masked text was, and its Name lets HidePassword find it. DefaultTextBlockStyle must
            // exist in application resources, because FindResource throws when the key is missing.
            var textBlock = new TextBlock
            {
                Text = passwordBox.Password,
                Name = "RevealedPasswordText",
                VerticalAlignment = contentHost.VerticalAlignment,
                HorizontalAlignment = contentHost.HorizontalAlignment,
                Margin = contentHost.Margin,
                Padding = contentHost.Padding,
                Style = (Style)Application.Current.FindResource("DefaultTextBlockStyle")
            };
            grid.Children.Add(textBlock);
        }

        /// <summary>
        /// パスワード非表示
        /// </summary>
        /// <param name="b"></param>
        private static void HidePassword(Button b)
        {
            PasswordBox passwordBox = GuiUtils.FindParent<PasswordBox>(b);
            // The same parts lookup as ShowPassword; if either part is missing, visibility is left
            // unchanged.
            if (!(passwordBox.Template.FindName("PART_ContentGrid", passwordBox) is Grid grid)) return;
            if (!(grid.FindName("PART_ContentHost") is ScrollViewer contentHost)) return;

            // The host is made visible again before the lookup, whether or not a revealed
            // TextBlock exists.
            contentHost.Visibility = Visibility.Visible;

            // 追加したTextBlockを取得して削除
            var textBlock = grid.Children.OfType<TextBlock>().SingleOrDefault(c => c.Name == "RevealedPasswordText");
            // No TextBlock is present when the password was empty or has already been hidden.
            if (textBlock == null) return;

            grid.Children.Remove(textBlock);
        }
    }
}
