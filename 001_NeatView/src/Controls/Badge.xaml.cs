/*
 * Displays content inside a badge whose color comes from a fixed set of theme brushes. Setting
 * Color runs the change callback, which maps the enum value to a resource key and attaches
 * ColorBrush to that resource. The constructor runs the same mapping once, because the registered
 * default (Green) never triggers the callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NeatView.Controls
{
    public class Badge : ContentControl
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(BadgeColor), typeof(Badge),
                new PropertyMetadata(BadgeColor.Green, OnColorChanged));

        public static readonly DependencyProperty ColorBrushProperty =
            DependencyProperty.Register("ColorBrush", typeof(Brush), typeof(Badge),
                new PropertyMetadata(null));

        public static readonly DependencyProperty BackgroundOpacityProperty =
            DependencyProperty.Register("BackgroundOpacity", typeof(double), typeof(Badge),
                new PropertyMetadata(0.5));

        public static readonly DependencyProperty BorderOpacityProperty =
            DependencyProperty.Register("BorderOpacity", typeof(double), typeof(Badge),
                new PropertyMetadata(1.0));
        
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Badge),
                new PropertyMetadata(new CornerRadius(5.0)));

        /// <summary>
        /// Points the default style key at Badge so the theme style for this type is used rather
        /// than the ContentControl style.
        /// </summary>
        static Badge() 
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Badge),
                new FrameworkPropertyMetadata(typeof(Badge)));
        }

        public Badge()
        {
            // Needed for badges that never set Color, e.g. a plain badge with the Green default
            // would otherwise keep a null ColorBrush.
            UpdateColorBrush();
        }

        public BadgeColor Color
        {
            get { return (BadgeColor)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        
        /// <summary>
        /// Read-only from outside; it is filled only by UpdateColorBrush.
        /// </summary>
        public Brush ColorBrush
        {
            get { return (Brush)GetValue(ColorBrushProperty); }
            private set { SetValue(ColorBrushProperty, value); }
        }

        public double BackgroundOpacity
        {
            get { return (double)GetValue(BackgroundOpacityProperty); }
            set { SetValue(BackgroundOpacityProperty, value); }
        }

        public double BorderOpacity
        {
            get { return (double)GetValue(BorderOpacityProperty); }
            set { SetValue(BorderOpacityProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var badge = (Badge)d;
            badge.UpdateColorBrush();
        }

        /// <summary>
        /// Each BadgeColor value maps to one brush key, and values not listed fall back to
        /// GreenBrush. The keys must match the names in the resource dictionaries exactly,
        /// including the "Grey" spelling used for the gray values.
        /// </summary>
        private void UpdateColorBrush()
        {
            string brushResourceKey;


			switch (Color)
            {
                case BadgeColor.Green:
                    brushResourceKey = "GreenBrush";
                    break;
                case BadgeColor.Red:
                    brushResourceKey = "RedBrush";
                    break;
                case BadgeColor.Blue:
                    brushResourceKey = "BlueBrush";
                    break;
                case BadgeColor.Yellow:
                    brushResourceKey = "YellowBrush";
                    break;
                case BadgeColor.Violet:
                    brushResourceKey = "VioletBrush";
                    break;
                case BadgeColor.Orange:
                    brushResourceKey = "OrangeBrush";
                    break;
                case BadgeColor.Amber:
                    brushResourceKey = "AmberBrush";
                    break;
                case BadgeColor.Gray:
                    brushResourceKey = "GreyBrush";
                    break;
                case BadgeColor.LightGray:
                    brushResourceKey = "LightGreyBrush";
                    break;
                case BadgeColor.DarkGray:
                    brushResourceKey = "DarkGreyBrush";
                    break;
                default:
                    brushResourceKey = "GreenBrush";
                    break;
            }
            // A resource reference rather than a looked-up brush, so ColorBrush is resolved again
            // whenever the resource behind the key is replaced, for example when the theme
            // changes.
            SetResourceReference(ColorBrushProperty, brushResourceKey);
        }
    }
}
