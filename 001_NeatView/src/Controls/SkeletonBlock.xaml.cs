/*
 * Placeholder block whose only setting of its own is a CornerRadius dependency property,
 * defaulting to 4 on every corner, for its markup to use.
 */
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls {
    /// <summary>
    /// SkeletonBlock.xaml 的交互逻辑
    /// </summary>
    public partial class SkeletonBlock : UserControl {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(SkeletonBlock), 
                new PropertyMetadata(new CornerRadius(4)));
        
        public CornerRadius CornerRadius {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
        
        public SkeletonBlock() {
            InitializeComponent();
        }
    }
}
