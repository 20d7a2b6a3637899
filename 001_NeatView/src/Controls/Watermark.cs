/*
 * Attaches a grey hint to a TextBox when Watermark.Text is set on it and keeps the hint in step
 * with the box's text. OnTextChanged hooks TextChanged and Loaded while no adorner is stored yet.
 * After that, those events and every later change of the hint call Refresh. Refresh creates the
 * HintAdorner once an adorner layer exists and keeps it in the private Adorner property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>
    /// Watermark.Text on a TextBox shows a grey hint over it while the box is empty.
    /// </summary>
    public static class Watermark
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(Watermark), new PropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// Holds the box's HintAdorner, so Refresh reuses one adorner per box and OnTextChanged can
        /// tell whether the box was set up.
        /// </summary>
        private static readonly DependencyProperty AdornerProperty =
            DependencyProperty.RegisterAttached("Adorner", typeof(HintAdorner), typeof(Watermark));

        public static string GetText(DependencyObject element) => (string)element.GetValue(TextProperty);

        public static void SetText(DependencyObject element, string value) => element.SetValue(TextProperty, value);

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On any element but a TextBox the value is stored but nothing is drawn.
            if (d is not TextBox box) return;
            if (box.GetValue(AdornerProperty) == null)
            {
                box.TextChanged += (_, _) => Refresh(box);
                box.Loaded += (_, _) => Refresh(box);
            }

            Refresh(box);
        }

        private static void Refresh(TextBox box)
        {
            var layer = AdornerLayer.GetAdornerLayer(box);
            // Until the box sits under an adorner decorator there is no layer, so nothing happens
            // here; the Loaded handler tries again.
            if (layer == null) return;
            var adorner = (HintAdorner)box.GetValue(AdornerProperty);
            if (adorner == null)
            {
                adorner = new HintAdorner(box);
                box.SetValue(AdornerProperty, adorner);
                layer.Add(adorner);
            }

            // For example, an empty box with hint "Search" shows it; typing "a", or a null or
            // empty hint, collapses it.
            adorner.Visibility = string.IsNullOrEmpty(box.Text) && !string.IsNullOrEmpty(GetText(box)) ? Visibility.Visible : Visibility.Collapsed;
            adorner.InvalidateVisual();
        }

        private sealed class HintAdorner : Adorner
        {
            public HintAdorner(TextBox box) : base(box)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var box = (TextBox)AdornedElement;
                var text = new FormattedText(GetText(box) ?? string.Empty, System.Globalization.CultureInfo.CurrentUICulture, box.FlowDirection,
                    new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch), box.FontSize, Brushes.Gray,
                    VisualTreeHelper.GetDpi(box).PixelsPerDip);
                // The hint starts at the box's inner top-left plus 2 units to the right; padding 4
                // and border 1 put it at x 7, y 5.
                drawingContext.DrawText(text, new Point(box.Padding.Left + box.BorderThickness.Left + 2, box.Padding.Top + box.BorderThickness.Top));
            }
        }
    }
}
