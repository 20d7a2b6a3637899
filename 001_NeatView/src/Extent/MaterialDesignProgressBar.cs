/*
 * Declares five attached properties for styling a progress bar, each with a static getter and
 * setter. No change callbacks are registered, so setting them runs no code here. Any visible
 * effect depends on templates or styles that read them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NeatView.Extent
{
    public class MaterialDesignProgressBar
    {
        /// <summary>
        /// HighlightBrush reads back as null until set.
        /// </summary>
        public static readonly DependencyProperty HighlightBrushProperty = DependencyProperty.RegisterAttached("HighlightBrush", typeof(Brush), typeof(MaterialDesignProgressBar), new PropertyMetadata(null));
        /// <summary>
        /// IsRotationEnabled is the only property here that defaults to true; the others default to
        /// null or zero.
        /// </summary>
        public static readonly DependencyProperty IsRotationEnabledProperty = DependencyProperty.RegisterAttached("IsRotationEnabled", typeof(bool), typeof(MaterialDesignProgressBar), new PropertyMetadata(true));
        /// <summary>
        /// StrokeThickness defaults to 0.0, and the value is stored without range checks.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.RegisterAttached("StrokeThickness", typeof(double), typeof(MaterialDesignProgressBar), new PropertyMetadata(0.0));
        /// <summary>
        /// CornerRadius is a plain double, not the WPF CornerRadius structure, so it holds a single
        /// number.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(double), typeof(MaterialDesignProgressBar), new PropertyMetadata(0.0));
        /// <summary>
        /// TrackInset defaults to a Thickness of zero on all four sides.
        /// </summary>
        public static readonly DependencyProperty TrackInsetProperty = DependencyProperty.RegisterAttached("TrackInset", typeof(Thickness), typeof(MaterialDesignProgressBar), new PropertyMetadata(new Thickness(0)));

        public static void SetHighlightBrush(DependencyObject element, Brush value)
        {
            element.SetValue(HighlightBrushProperty, value);
        }

        public static Brush GetHighlightBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(HighlightBrushProperty);
        }

        public static void SetTrackInset(DependencyObject element, Thickness value)
        {
            element.SetValue(TrackInsetProperty, value);
        }

        public static Thickness GetTrackInset(DependencyObject element)
        {
            // The value-type getters can cast directly because an unset element yields the
            // registered default, never null.
            return (Thickness)element.GetValue(TrackInsetProperty);
        }
        public static void SetCornerRadius(DependencyObject element, double value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }

        public static double GetCornerRadius(DependencyObject element)
        {
            return (double)element.GetValue(CornerRadiusProperty);
        }
        /// <summary>
        /// Returns true for any element where the property was never set.
        /// </summary>
        public static bool GetIsRotationEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsRotationEnabledProperty);
        }

        public static double GetStrokeThickness(DependencyObject element)
        {
            return (double)element.GetValue(StrokeThicknessProperty);
        }

        public static void SetIsRotationEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsRotationEnabledProperty, value);
        }

        public static void SetStrokeThickness(DependencyObject element, double value)
        {
            element.SetValue(StrokeThicknessProperty, value);
        }
    }
}
