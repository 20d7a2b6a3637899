using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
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
    public class EmailNotificationsSettingsVm : SettingsPageDialogViewModel<EmailNotificationsSettingsDlg, SettingsEmailNotifications>
    {
        private bool isSending;

        private readonly List<EmailProviderInfo> providers;

        public override string Title
        {
            get
            {
                return Loc.Get(e.fd(1462440676));
            }
        }

        public override object Icon
        {
            get
            {
                return FlatIcon.Get(e.fd(1462440653));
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
                this.RaisePropertyChanged(() => this.Enabled);
            }
        }

        public List<EmailProviderInfo> Providers
        {
            get
            {
                return this.providers;
            }
        }

        public EmailProviderInfo SelectedProvider
        {
            get
            {
                foreach (EmailProviderInfo provider in this.Providers)
                {
                    if (string.Equals(provider.Name, this.Settings.Provider, StringComparison.OrdinalIgnoreCase))
                    {
                        return provider;
                    }
                }
                // Falls back to the first entry when the stored provider name matches none of the
                // list, including when it is null or empty, so the combo box always shows a
                // provider. This indexes into the list and would throw if it were ever empty; the
                // constructor always adds two entries.
                return this.Providers[0];
            }

            set
            {
                if (value == null)
                {
                    return;
                }
                // Re-selecting the provider that is already stored keeps the user's host, port and
                // SSL values as long as a host is set. Without this check, binding the saved
                // provider back on load would overwrite hand-edited values with the preset.
                if (string.Equals(this.Settings.Provider, value.Name, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(this.Settings.Host))
                {
                    return;
                }
                // Preset fields that are null or empty leave the current values alone. Picking the
                // custom entry therefore only changes the provider name and keeps whatever host,
                // port and SSL the user had.
                this.Settings.Provider = value.Name;
                if (!string.IsNullOrEmpty(value.Host))
                {
                    this.Settings.Host = value.Host;
                }
                if (value.Port.HasValue)
                {
                    this.Settings.Port = value.Port.Value;
                }
                if (value.EnableSsl.HasValue)
                {
                    this.Settings.EnableSsl = value.EnableSsl.Value;
                }
                this.RaisePropertyChanged(() => this.SelectedProvider);
                this.RaisePropertyChanged(() => this.Host);
                this.RaisePropertyChanged(() => this.Port);
                this.RaisePropertyChanged(() => this.EnableSsl);
                this.RaisePropertyChanged(() => this.IsCustomProvider);
                this.RaisePropertyChanged(() => this.IsGmailProvider);
            }
        }

        /// <summary>
        /// Compared case-insensitively against the same key the custom preset is built with in the
        /// constructor, so the two must stay in step.
        /// </summary>
        public bool IsCustomProvider
        {
            get
            {
                return string.Equals(this.Settings.Provider, e.fd(1462440467), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Uses the same key as the first preset in the constructor; changing one without the other
        /// makes this always false.
        /// </summary>
        public bool IsGmailProvider
        {
            get
            {
                return string.Equals(this.Settings.Provider, e.fd(1462466110), StringComparison.OrdinalIgnoreCase);
            }
        }

        public string Host
        {
            get
            {
                return this.Settings.Host;
            }
            set
            {
                this.Settings.Host = value;
                this.RaisePropertyChanged(() => this.Host);
            }
        }

        public int Port
        {
            get
            {
                return this.Settings.Port;
            }
            set
            {
                this.Settings.Port = value;
                this.RaisePropertyChanged(() => this.Port);
            }
        }

        public bool EnableSsl
        {
            get
            {
                return this.Settings.EnableSsl;
            }
            set
            {
                this.Settings.EnableSsl = value;
                this.RaisePropertyChanged(() => this.EnableSsl);
            }
        }

        public string Username
        {
            get
            {
                return this.Settings.Username;
            }
            set
            {
                this.Settings.Username = value;
                this.RaisePropertyChanged(() => this.Username);
            }
        }

        public string SenderEmail
        {
            get
            {
                return this.Settings.SenderEmail;
            }
            set
            {
                this.Settings.SenderEmail = value;
                this.RaisePropertyChanged(() => this.SenderEmail);
            }
        }

        public string Recipient
        {
            get
            {
                return this.Settings.Recipient;
            }
            set
            {
                this.Settings.Recipient = value;
                this.RaisePropertyChanged(() => this.Recipient);
            }
        }

        public string Password
        {
            get
            {
                return this.Settings.Password;
            }
            set
            {
                // Raises no change notification, unlike the other fields. Only the view writes
                // this value, so nothing bound to it needs refreshing.
                this.Settings.Password = value;
            }
        }

        public bool IsSending
        {
            get
            {
                return this.isSending;
            }
            private set
            {
                this.isSending = value;
                this.RaisePropertyChanged(() => this.IsSending);
            }
        }

        public ICommand SendTestCommand
        {
            get
            {
                // A new command is built on every get. Its enabled state is re-read through
                // CommandManager, which is why SendTest invalidates it by hand.
                return new DelegateCommand(this.SendTest, this.CanSendTest);
            }
        }

        public ICommand OpenAppPasswordsCommand
        {
            get
            {
                return new DelegateCommand(OpenAppPasswords, null);
            }
        }

        public EmailNotificationsSettingsVm()
        {
            // The order matters: the first entry is the fallback in SelectedProvider. A preset
            // gives 587 with SSL on; the custom entry leaves every field null so that selecting it
            // copies nothing.
            this.providers = new List<EmailProviderInfo>()
            {
                new EmailProviderInfo(e.fd(1462466110), e.fd(1462440454), 587, true),
                new EmailProviderInfo(e.fd(1462440467), null, null, null)
            };
        }

        /// <summary>
        /// Declared async void because it is a command handler. Every failure is caught below, so
        /// no exception can escape to the dispatcher.
        /// </summary>
        private async void SendTest()
        {
            // Set before the send and cleared in finally, so CanSendTest blocks a second send
            // while one is running and releases it even after a failure.
            this.IsSending = true;
            // Forces WPF to re-query CanExecute at once. Otherwise the button stays enabled until
            // the next input event.
            CommandManager.InvalidateRequerySuggested();
            try
            {
                try
                {
                    // The SMTP send runs off the UI thread so the settings page stays responsive.
                    // The await returns to the UI context before any dialog is shown.
                    await Task.Run(this.SendTestEmail);
                    TextMessageDialogViewModel message = new TextMessageDialogViewModel(Loc.Get(e.fd(1462440544)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    await OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(message), false, null, true, false, new Thickness());
                }
                catch (Exception ex)
                {
                    // The exception message is passed as a format argument to the localized error
                    // text, so the user sees the SMTP failure reason.
                    TextMessageDialogViewModel errorMessage = new TextMessageDialogViewModel(Loc.Get(e.fd(1462440532), ex.Message), MessageBoxButton.OK, MessageBoxImage.Hand);
                    await OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(errorMessage), false, null, true, false, new Thickness());
                }
            }
            finally
            {
                // Runs only after the result dialog has been awaited, so the button stays disabled
                // while that dialog is open.
                this.IsSending = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool CanSendTest()
        {
            // The password, host and sender are not checked here. A send with missing values fails
            // inside SendTest and is reported through the error dialog.
            return !string.IsNullOrWhiteSpace(this.Username) && !string.IsNullOrWhiteSpace(this.Recipient) && !this.IsSending;
        }

        private void SendTestEmail()
        {
            EmailNotificationService.SendTest(this.Settings);
        }

        /// <summary>Opens the page where a Google account makes an app password for SMTP.</summary>
        private void OpenAppPasswords()
        {
            BrowserHelpers.OpenWebsite("https://myaccount.google.com/apppasswords");
        }

        /// <summary>
        /// Immutable preset. Null fields mean "leave the current setting unchanged" when the preset
        /// is applied.
        /// </summary>
        public class EmailProviderInfo
        {
            private readonly string name;

            private readonly string host;

            private readonly int? port;

            private readonly bool? enableSsl;

            public string Name
            {
                get
                {
                    return this.name;
                }
            }

            public string Host
            {
                get
                {
                    return this.host;
                }
            }

            public int? Port
            {
                get
                {
                    return this.port;
                }
            }

            public bool? EnableSsl
            {
                get
                {
                    return this.enableSsl;
                }
            }

            public override string ToString()
            {
                // The combo box displays the name through this override.
                return this.Name;
            }

            public EmailProviderInfo(string name, string host, int? port, bool? enableSsl)
            {
                this.name = name;
                this.host = host;
                this.port = port;
                this.enableSsl = enableSsl;
            }
        }
    }
}
