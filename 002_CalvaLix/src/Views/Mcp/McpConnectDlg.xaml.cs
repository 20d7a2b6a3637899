/*
 * Code-behind for the McpConnect dialog; the view model becomes DataContext before the XAML loads.
 */
using System.Windows.Controls;
using CalvaLix.ViewModels.Mcp;

namespace CalvaLix.Views.Mcp {

    public partial class McpConnectDlg : UserControl {

        public McpConnectDlg(McpConnectDialogViewModel vm) {
            this.DataContext = vm;
            this.InitializeComponent();
        }
    }
}
