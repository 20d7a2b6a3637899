namespace CalvaLix.ViewModels.Settings
{
    public class LocalAppNotificationsSettingsVm : SettingsPageDialogViewModel<CalvaLix.Views.Settings.LocalAppNotificationsSettingsDlg, CalvaLix.Models.Settings.SettingsLocalAppNotifications>
    {
        private CalvaLix.Services.Notifications.Implementation.LocalAppNotificationService localAppChannel;

        public CalvaLix.Services.Notifications.Implementation.LocalAppNotificationService LocalAppChannel
        {
            get
            {
                return this.localAppChannel;
            }
            set
            {
                this.localAppChannel = value;
            }
        }

        public override System.String Title
        {
            get
            {
                return CalvaLix.Common.Localization.Loc.Get(e.fd(1462440746));
            }
        }

        public override System.Object Icon
        {
            get
            {
                return NeatView.Controls.FlatIcon.Get(e.fd(1462440734));
            }
        }

        public System.Boolean Enabled
        {
            get
            {
                return this.Settings.Enabled;
            }
            set
            {
                this.Settings.Enabled = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.Enabled));
            }
        }

        public System.String Path
        {
            get
            {
                return this.Settings.Path;
            }
            set
            {
                this.Settings.Path = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Path));
            }
        }

        public System.String Arguments
        {
            get
            {
                return this.Settings.Arguments;
            }
            set
            {
                this.Settings.Arguments = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Arguments));
            }
        }

        public System.Windows.Input.ICommand BrowsePathCommand
        {
            get
            {
                return new NeatView.Misc.DelegateCommand(new System.Action(this.BrowsePath), null);
            }
        }

        public System.Windows.Input.ICommand SendTestCommand
        {
            get
            {
                return new NeatView.Misc.DelegateCommand(new System.Action(this.SendTest), new System.Func<System.Boolean>(this.CanSendTest));
            }
        }

        private void BrowsePath()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Title = CalvaLix.Common.Localization.Loc.Get(e.fd(1462440941));
            // The filter pairs each localized label with a pattern, joined with pipe-separated
            // segments as the Windows Forms filter syntax expects.
            fileDialog.Filter = CalvaLix.Common.Localization.Loc.Get(e.fd(1462440920)) + e.fd(1462440849) + CalvaLix.Common.Localization.Loc.Get(e.fd(1462440043)) + e.fd(1462439973);
            // The using block disposes the dialog, which is a component.
            using (System.Windows.Forms.OpenFileDialog dialog = fileDialog)
            {
                if (!System.String.IsNullOrWhiteSpace(this.Path))
                {
                    // Starts browsing in the folder of the current program. GetDirectoryName
                    // throws on a path with invalid characters; the dialog then opens where it would.
                    try
                    {
                        dialog.InitialDirectory = System.IO.Path.GetDirectoryName(this.Path);
                    }
                    catch (System.ArgumentException)
                    {
                    }
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.Path = dialog.FileName;
                }
            }
        }

        private static System.Threading.Tasks.Task ShowMessageAsync(System.String text, System.Windows.MessageBoxImage image)
        {
            NeatView.ViewModels.TextMessageDialogViewModel message = new NeatView.ViewModels.TextMessageDialogViewModel(text, System.Windows.MessageBoxButton.OK, image);
            return CalvaLix.Common.Helpers.OverlayHelper.GetGlobalOverlay().ShowDialog(new NeatView.ViewModels.TitledDialogViewModel(message), false, null, true, false, new System.Windows.Thickness());
        }

        private async void SendTest()
        {
            try
            {
                // Runs synchronously on the UI thread, unlike the e-mail test. It fails with a
                // NullReferenceException, reported by the catch below, when no channel has been
                // assigned.
                this.LocalAppChannel.SendTest(null);
                await ShowMessageAsync(CalvaLix.Common.Localization.Loc.Get(e.fd(1462440586)), System.Windows.MessageBoxImage.Asterisk);
            }
            catch (System.Exception ex)
            {
                await ShowMessageAsync(CalvaLix.Common.Localization.Loc.Get(e.fd(1462440829), ex.Message), System.Windows.MessageBoxImage.Hand);
            }
        }

        private System.Boolean CanSendTest()
        {
            // Only checks that a path is entered; whether the file exists is found out when the
            // test runs.
            return !System.String.IsNullOrWhiteSpace(this.Path);
        }
    }
}
