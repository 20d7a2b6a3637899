/*
 * Code-behind for the dashboard; the view model becomes DataContext before the XAML loads.
 */
using System.Windows.Controls;
using CalvaLix.ViewModels.Dashboard;

namespace CalvaLix.Views.Dashboard {
    public partial class DashboardView : UserControl {

        public DashboardView(DashboardViewModel vm) {
            this.DataContext = vm;
            this.InitializeComponent();
        }
    }
}
