/*
 * Declares a ContentHeight attached double with plain get and set accessors. No metadata is
 * registered, so the default is 0 and nothing here reacts to changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Drawing.Drawing2D;

namespace NeatView.Extent
{
    public static class ComboBoxExtensions
    {
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.RegisterAttached("ContentHeight", typeof(double), typeof(ComboBoxExtensions));

        public static void SetContentHeight(DependencyObject element, double value)
    {
        element.SetValue(ContentHeightProperty,value);
    }

        public static double GetContentHeight(DependencyObject element)
        {
            return (double) element.GetValue(ContentHeightProperty);
        }
    }
}
