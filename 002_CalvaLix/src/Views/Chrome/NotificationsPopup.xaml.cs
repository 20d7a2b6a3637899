/*
 * Code-behind for the notifications popup; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalvaLix.Views.Chrome {
    public partial class NotificationsPopup : UserControl {

        public NotificationsPopup() {
            this.InitializeComponent();
        }
    }
}
