using System.Windows.Controls;

namespace CalvaLix.Views.Dashboard.Heatmap {

    /// <summary>
    /// Tooltip content for one heatmap cell.
    /// </summary>
    public partial class HeatmapCellTooltip : UserControl {

        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public HeatmapCellTooltip() {
            InitializeComponent();
        }
    }
}
