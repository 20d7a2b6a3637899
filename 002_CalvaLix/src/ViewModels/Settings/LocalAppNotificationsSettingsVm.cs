/*
 * A settings page for a program path and its arguments, used as a notification channel. Enabled,
 * Path and Arguments read and write the SettingsLocalAppNotifications object that the base class
 * loads, and each setter raises a change notification so bound controls refresh. BrowsePath fills
 * Path from a file dialog. SendTest asks LocalAppChannel to send a test and then shows the outcome
 * in an overlay message. LocalAppChannel has to be assigned from outside before a test is sent.
 * The test command depends on Path not being blank.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Localization;
using CalvaLix.Models.Settings;
using CalvaLix.Services.Notifications.Implementation;
using CalvaLix.Views.Settings;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace CalvaLix.ViewModels.Settings
{
    public class LocalAppNotificationsSettingsVm : SettingsPageDialogViewModel<LocalAppNotificationsSettingsDlg, SettingsLocalAppNotifications>
    {
        /// <summary>
        /// Nothing in this class assigns it. If it is still null when a test runs, the
        /// NullReferenceException is caught in SendTest and shown as the error message.
        /// </summary>
        private LocalAppNotificationService localAppChannel;

        public LocalAppNotificationService LocalAppChannel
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

        public override string Title
        {
            get
            {
                return Loc.Get(e.fd(1462440746));
            }
        }

        public override object Icon
        {
            get
            {
                return FlatIcon.Get(e.fd(1462440734));
            }
        }

        public bool Enabled
        {
            get
            {
                return this.Settings.Enabled;
            }
            set
            {
                this.Settings.Enabled = value;
                // The notification is raised after the settings object is written, so a bound
                // control reads the new value back.
                this.RaisePropertyChanged(() => this.Enabled);
            }
        }

        public string Path
        {
            get
            {
                return this.Settings.Path;
            }
            set
            {
                this.Settings.Path = value;
                this.RaisePropertyChanged(() => this.Path);
            }
        }

        public string Arguments
        {
            get
            {
                return this.Settings.Arguments;
            }
            set
            {
                this.Settings.Arguments = value;
                this.RaisePropertyChanged(() => this.Arguments);
            }
        }

        public ICommand BrowsePathCommand
        {
            get
            {
                // Each read of this property builds a new command object.
                return new DelegateCommand(this.BrowsePath, null);
            }
        }

        public ICommand SendTestCommand
        {
            get
            {
                // CanSendTest is the command's condition, so the test depends on Path not being
                // blank.
                return new DelegateCommand(this.SendTest, this.CanSendTest);
            }
        }

        private void BrowsePath()
        {
            // The using block disposes the dialog once ShowDialog has returned and the chosen name
            // has been copied out.
            using (OpenFileDialog dialog = new OpenFileDialog
            {
                Title = Loc.Get(e.fd(1462440941)),
                Filter = Loc.Get(e.fd(1462440920)) + e.fd(1462440849) + Loc.Get(e.fd(1462440043)) + e.fd(1462439973)
            })
            {
                if (!string.IsNullOrWhiteSpace(this.Path))
                {
                    // Starts browsing in the folder of the current program. GetDirectoryName
                    // throws on a path with invalid characters; the dialog then opens where it would.
                    try
                    {
                        dialog.InitialDirectory = System.IO.Path.GetDirectoryName(this.Path);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                // Only OK writes back. On cancel, Path keeps its old value, and no change
                // notification is raised.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.Path = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Shows a one-button message with the given icon in the app's global overlay. SendTest
        /// awaits the task it returns.
        /// </summary>
        private static Task ShowMessageAsync(string text, MessageBoxImage image)
        {
            TextMessageDialogViewModel message = new TextMessageDialogViewModel(text, MessageBoxButton.OK, image);
            return OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(message), false, null, true, false, new Thickness());
        }

        /// <summary>
        /// The method is async void, so nothing outside can catch its errors. The try/catch here
        /// turns any exception from the channel into a message for the user.
        /// </summary>
        private async void SendTest()
        {
            try
            {
                // This call runs synchronously. The success message is shown only if it returns
                // without throwing.
                this.LocalAppChannel.SendTest(null);
                await ShowMessageAsync(Loc.Get(e.fd(1462440586)), MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                // The exception's Message is passed as the argument of the localized error text.
                await ShowMessageAsync(Loc.Get(e.fd(1462440829), ex.Message), MessageBoxImage.Hand);
            }
        }

        private bool CanSendTest()
        {
            // A path of only spaces counts as blank, so the test stays unavailable.
            return !string.IsNullOrWhiteSpace(this.Path);
        }
    }
}
