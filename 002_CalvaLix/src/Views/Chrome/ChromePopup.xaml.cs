/*
 * Code-behind for the chrome popup; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalvaLix.Views.Chrome {

    public partial class ChromePopup : UserControl {

        public ChromePopup() {
            this.InitializeComponent();
        }
    }
}
