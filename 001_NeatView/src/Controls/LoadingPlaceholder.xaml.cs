/*
 * Code-behind for a placeholder control that only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace NeatView.Controls {
    /// <summary>
    /// LoadingPlaceholder.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingPlaceholder : UserControl {
        public LoadingPlaceholder() {
            InitializeComponent();
        }
    }
}
