using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NeatView.Controls
{
    /// <summary>
    /// Hosts a vector icon Canvas in a Viewbox and paints its shapes with Color, or with a fixed
    /// grey when Color is null, unless the Canvas carries KeepColor.
    /// </summary>
    public class FlatIcon : ContentControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Brush), typeof(FlatIcon), new PropertyMetadata(null));

        /// <summary>Default color in case <see cref="Color"/> is not set.</summary>
        private static readonly Brush DefaultColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9E9E9E"));

        public static readonly DependencyProperty VisualProperty = DependencyProperty.Register(
            "Visual", typeof(object), typeof(FlatIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty KeepColorProperty
            = DependencyProperty.RegisterAttached("KeepColor", typeof(bool), typeof(FlatIcon), new PropertyMetadata(false));

        #region Properties

        public object Visual
        {
            get => GetValue(VisualProperty);
            set => SetValue(VisualProperty, value);
        }

        public Brush Color
        {
            get => (Brush)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// Read from the Canvas when Visual changes; repainting checks the attached value on the
        /// Canvas directly instead.
        /// </summary>
        public bool KeepColor { get; private set; }

        #endregion

        /// <summary>
        /// Returns null when the key is not found, so callers must check before use.
        /// </summary>
        public static FlatIcon Get(string iconKey)
        {
            object foundVisual = System.Windows.Application.Current.TryFindResource(iconKey);
            if (foundVisual == null)
                return null;
            return new FlatIcon { Visual = foundVisual };
        }

        public static FlatIcon Get(string iconKey, System.Windows.Controls.UserControl userControl)
        {
            object foundVisual = userControl.TryFindResource(iconKey);
            if (foundVisual == null) return null;
            return new FlatIcon { Visual = foundVisual };
        }

        public FlatIcon Resize(double width, double height)
        {
            Height = height;
            Width = width;

            return this;
        }

        public static bool GetKeepColor(DependencyObject element)
        {
            return (bool)element.GetValue(KeepColorProperty);
        }

        public static void SetKeepColor(DependencyObject element, bool value)
        {
            element.SetValue(KeepColorProperty, value);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == VisualProperty)
            {
                if (e.NewValue is Canvas canvas)
                {
                    // A Canvas without the attached value gives false, so it will be tinted.
                    KeepColor = (canvas.GetValue(KeepColorProperty) as bool?) ?? false;

                    // If Canvas is already the Viewbox' child, don't do anything
                    if (Content is Viewbox viewbox && viewbox.Child == canvas)
                        return;

                    // Extract Canvas from current Viewbox (cannot have multiple parents).
                    if (canvas.Parent is Viewbox parentViewbox)
                        parentViewbox.Child = null;

                    // Insert Canvas into new Viewbox.
                    if (canvas.Parent == null)
                        Content = new Viewbox { Child = canvas };
                }
            }

            // Both a new icon and a new colour trigger a repaint, so setting them in either order
            // ends painted.
            if (e.Property == VisualProperty || e.Property == ColorProperty)
                RepaintIfNeeded();
        }

        /// <summary>
        /// Stores each shape's current fill, or its stroke when Paint changes the stroke, in Tag
        /// before painting, so ResetColor can put it back. Calling it twice stores the forced brush
        /// and loses the first one.
        /// </summary>
        public void ForceRepaint(Brush brush)
        {
            if (((Viewbox)Content)?.Child is Canvas canvas)
                foreach (var shape in canvas.Children.OfType<Shape>())
                {
                    // Tag is overwritten here, so any other use of a shape's Tag is lost.
                    shape.Tag = shape.Stroke != null && shape.Stroke != Brushes.Transparent && shape.StrokeThickness > 0
                        && (shape.Fill == null || shape.Fill == Brushes.Transparent) ? shape.Stroke : shape.Fill;
                    Paint(shape, brush);
                }
        }

        public void ResetColor()
        {
            // Shapes never passed through ForceRepaint have no stored brush and get painted with
            // null.
            if (((Viewbox)Content)?.Child is Canvas canvas)
                foreach (var shape in canvas.Children.OfType<Shape>())
                {
                    Paint(shape, shape.Tag as Brush);
                }
        }

        /// <summary>
        /// Repaints icon with given <see cref="Color"/> if <see cref="KeepColor"/> is <c>false</c>
        /// </summary>
        private void RepaintIfNeeded()
        {
            if (Content == null)
                return;

            // Content is assumed to be a Viewbox here; any other content throws when its child is
            // read.
            if ((Content as Viewbox).Child is Canvas canvas)
            {
                if (GetKeepColor(canvas))
                {
                    return;
                }

                foreach (var shape in canvas.Children.OfType<Shape>())
                    Paint(shape, Color ?? DefaultColor);
            }
        }

        private void Paint(Shape shape, Brush brush)
        {
            /* Note:
                Basic drawing rule for WPF and SVG icons:

                 - If the Stroke is transparent, nothing is drawn there.
                 - If the Fill is transparent, nothing is drawn there, unless the Stroke is also drawn there.
            */

            // Prevent transparent fill
            if (shape.Stroke != null && shape.Stroke != Brushes.Transparent
                && shape.StrokeThickness > 0
                && (shape.Fill == null || shape.Fill == Brushes.Transparent))
            {
                shape.Stroke = brush;
            }
            else
            {
                shape.Fill = brush;
            }
        }
    }
}
