/*
 * Code-behind for the window-chrome content, bound to a ChromeContentVm; the notifications button
 * is bound to that model's Notifications child instead.
 */
using System.Windows.Controls;
using CalvaLix.ViewModels.Chrome;

namespace CalvaLix.Views.Chrome {

    public partial class ChromeContent : UserControl {

        #region event handlers

        #endregion

        #region constructors and destructor

        public ChromeContent(ChromeContentVm vm) {
            this.DataContext = vm;
            this.InitializeComponent();
            // Lets the settings button take clicks inside the window's chrome area; it needs the
            // named fields that InitializeComponent sets.
            System.Windows.Shell.WindowChrome.SetIsHitTestVisibleInChrome(this.SettingsButton, true);
            this.NotificationsButtonControl.DataContext = vm.Notifications;
        }

        #endregion
    }
}
