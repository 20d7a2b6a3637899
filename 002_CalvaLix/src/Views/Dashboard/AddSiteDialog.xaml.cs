/*
 * Code-behind for the add-site dialog; the view model becomes DataContext before the XAML loads.
 */
using System.Windows.Controls;
using CalvaLix.ViewModels.Dashboard;

namespace CalvaLix.Views.Dashboard {
    public partial class AddSiteDialog : UserControl {

        public AddSiteDialog(AddSiteDialogViewModel vm) {
            this.DataContext = vm;
            this.InitializeComponent();
        }
    }
}
