using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NeatView.Views
{
    /// <summary>
    /// Holds a window's popup panels. While one is open a transparent closing border lies under
    /// them: a click on it hides them all.
    /// </summary>
    public class PopupOverlay : Grid
    {
        private readonly Border _closingBorder = new Border { Background = Brushes.Transparent, Visibility = Visibility.Collapsed };

        public PopupOverlay()
        {
            Children.Add(_closingBorder);
            _closingBorder.MouseLeftButtonDown += (_, _) => HideAll();
        }

        /// <summary>Raised by HideAll with the popup it kept open, or null.</summary>
        public event EventHandler<UIElement> ClosedAll;

        public void Add(UIElement popup)
        {
            Children.Add(popup);
        }

        /// <summary>Hides every popup but the one given and the closing border with them.</summary>
        public void HideAll(UIElement except = null)
        {
            foreach (var popup in Children.OfType<UIElement>().Where(c => c != _closingBorder && c != except))
                popup.Visibility = Visibility.Hidden;
            if (except == null) HideClosingBorder();
            ClosedAll?.Invoke(this, except);
        }

        public void ShowClosingBorder()
        {
            _closingBorder.Visibility = Visibility.Visible;
        }

        public void HideClosingBorder()
        {
            _closingBorder.Visibility = Visibility.Collapsed;
        }
    }
}
