/*
 * Code-behind for a loading indicator control that defines an attached DotSize property,
 * defaulting to 0, which any element can carry and read back through GetDotSize.
 */
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls
{
    public partial class LoadingDots : UserControl
    {
        public LoadingDots()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty DotSizeProperty =
            DependencyProperty.RegisterAttached("DotSize", typeof(double), typeof(LoadingDots), new PropertyMetadata(0d));

        public static void SetDotSize(DependencyObject element, double value)
        {
            element.SetValue(DotSizeProperty, value);
        }

        public static double GetDotSize(DependencyObject element)
        {
            return (double)element.GetValue(DotSizeProperty);
        }
    }
}
