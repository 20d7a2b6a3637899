/*
 * Code-behind for the notifications button. The parameterless constructor leaves DataContext to be
 * inherited, while the other one binds the given NotificationsViewModel first.
 */
using System.Windows.Controls;
using CalvaLix.ViewModels.Chrome;

namespace CalvaLix.Views.Chrome {

    public partial class NotificationsButton : UserControl {

        public NotificationsButton() {
            this.InitializeComponent();
        }

        public NotificationsButton(NotificationsViewModel vm) {
            this.DataContext = vm;
            this.InitializeComponent();
        }
    }
}
