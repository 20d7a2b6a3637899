/*
 * Shows a busy overlay whose inner width, background opacity and background visibility can be set
 * from outside. The constructor gives these properties their working defaults before the XAML is
 * loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls
{
    /// <summary>
    /// Interaction logic for BusyIndicator.xaml
    /// </summary>
    public partial class BusyIndicator : UserControl
    {
        public static readonly DependencyProperty InnerWidthProperty = DependencyProperty.Register("InnerWidth", typeof(double), typeof(BusyIndicator), new PropertyMetadata(0.0));
        public static readonly DependencyProperty BackgroundVisibilityProperty = DependencyProperty.Register("BackgroundVisibility", typeof(Visibility), typeof(BusyIndicator), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty BackgroundOpacityProperty = DependencyProperty.Register("BackgroundOpacity", typeof(double), typeof(BusyIndicator), new PropertyMetadata(0.0));

        public double InnerWidth
        {
            get { return (double)GetValue(InnerWidthProperty); }
            set { SetValue(InnerWidthProperty, value); }
        }

        public double BackgroundOpacity
        {
            get { return (double)GetValue(BackgroundOpacityProperty); }
            set { SetValue(BackgroundOpacityProperty, value); }
        }

        public Visibility BackgroundVisibility
        {
            get { return (Visibility)GetValue(BackgroundVisibilityProperty); }
            set { SetValue(BackgroundVisibilityProperty, value); }
        }

        public BusyIndicator()
        {
            // These local values replace the registered defaults of 0.0 for width and opacity.
            // Consumer XAML attributes are applied after the constructor, so they still override
            // them, e.g. InnerWidth="32" wins over 64.
            InnerWidth = 64d;
            BackgroundOpacity = 0.25;
            BackgroundVisibility = Visibility.Visible;
            InitializeComponent();
        }
    }
}
