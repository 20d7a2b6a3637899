using System.Windows.Controls;

namespace CalvaLix.Views.Dashboard.Heatmap {

    /// <summary>
    /// Heatmap of site status over time buckets.
    /// </summary>
    public partial class StatusHeatmapView : UserControl {

        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public StatusHeatmapView() {
            InitializeComponent();
        }
    }
}
