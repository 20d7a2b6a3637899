using System.Windows;
using CalvaLix.ViewModels.Settings;

namespace CalvaLix.Views.Settings
{
    public partial class EmailNotificationsSettingsDlg
    {
        public EmailNotificationsSettingsDlg()
        {
            InitializeComponent();
        }

        // A PasswordBox cannot be bound: its text is handed to and from the view model here.
        private void OnPasswordLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is EmailNotificationsSettingsVm vm) PasswordBox.Password = vm.Password ?? string.Empty;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is EmailNotificationsSettingsVm vm && vm.Password != PasswordBox.Password) vm.Password = PasswordBox.Password;
        }
    }
}
