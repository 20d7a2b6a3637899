using CalvaLix.Common.Helpers;

namespace CalvaLix.ViewModels.Settings
{
    public class EmailNotificationsSettingsVm : SettingsPageDialogViewModel<CalvaLix.Views.Settings.EmailNotificationsSettingsDlg, CalvaLix.Models.Settings.SettingsEmailNotifications>
    {
        private System.Boolean isSending;

        private readonly System.Collections.Generic.List<EmailNotificationsSettingsVm.EmailProviderInfo> providers;

        public override System.String Title
        {
            get
            {
                return CalvaLix.Common.Localization.Loc.Get(e.fd(1462440676));
            }
        }

        public override System.Object Icon
        {
            get
            {
                return NeatView.Controls.FlatIcon.Get(e.fd(1462440653));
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

        public System.Collections.Generic.List<EmailNotificationsSettingsVm.EmailProviderInfo> Providers
        {
            get
            {
                return this.providers;
            }
        }

        public EmailNotificationsSettingsVm.EmailProviderInfo SelectedProvider
        {
            get
            {
                foreach (EmailNotificationsSettingsVm.EmailProviderInfo provider in this.Providers)
                {
                    if (System.String.Equals(provider.Name, this.Settings.Provider, System.StringComparison.OrdinalIgnoreCase))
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
                if (System.String.Equals(this.Settings.Provider, value.Name, System.StringComparison.OrdinalIgnoreCase) && !System.String.IsNullOrEmpty(this.Settings.Host))
                {
                    return;
                }
                // Preset fields that are null or empty leave the current values alone. Picking the
                // custom entry therefore only changes the provider name and keeps whatever host,
                // port and SSL the user had.
                this.Settings.Provider = value.Name;
                if (!System.String.IsNullOrEmpty(value.Host))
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
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<EmailNotificationsSettingsVm.EmailProviderInfo>((System.Linq.Expressions.Expression <System.Func < EmailNotificationsSettingsVm.EmailProviderInfo >>)(() => this.SelectedProvider));
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Host));
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Int32>((System.Linq.Expressions.Expression <System.Func < System.Int32 >>)(() => this.Port));
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.EnableSsl));
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.IsCustomProvider));
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.IsGmailProvider));
            }
        }

        /// <summary>
        /// Compared case-insensitively against the same key the custom preset is built with in the
        /// constructor, so the two must stay in step.
        /// </summary>
        public System.Boolean IsCustomProvider
        {
            get
            {
                return System.String.Equals(this.Settings.Provider, e.fd(1462440467), System.StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Uses the same key as the first preset in the constructor; changing one without the other
        /// makes this always false.
        /// </summary>
        public System.Boolean IsGmailProvider
        {
            get
            {
                return System.String.Equals(this.Settings.Provider, e.fd(1462466110), System.StringComparison.OrdinalIgnoreCase);
            }
        }

        public System.String Host
        {
            get
            {
                return this.Settings.Host;
            }
            set
            {
                this.Settings.Host = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Host));
            }
        }

        public System.Int32 Port
        {
            get
            {
                return this.Settings.Port;
            }
            set
            {
                this.Settings.Port = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Int32>((System.Linq.Expressions.Expression <System.Func < System.Int32 >>)(() => this.Port));
            }
        }

        public System.Boolean EnableSsl
        {
            get
            {
                return this.Settings.EnableSsl;
            }
            set
            {
                this.Settings.EnableSsl = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.EnableSsl));
            }
        }

        public System.String Username
        {
            get
            {
                return this.Settings.Username;
            }
            set
            {
                this.Settings.Username = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Username));
            }
        }

        public System.String SenderEmail
        {
            get
            {
                return this.Settings.SenderEmail;
            }
            set
            {
                this.Settings.SenderEmail = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.SenderEmail));
            }
        }

        public System.String Recipient
        {
            get
            {
                return this.Settings.Recipient;
            }
            set
            {
                this.Settings.Recipient = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Recipient));
            }
        }

        public System.String Password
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

        public System.Boolean IsSending
        {
            get
            {
                return this.isSending;
            }
            private set
            {
                this.isSending = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.IsSending));
            }
        }

        public System.Windows.Input.ICommand SendTestCommand
        {
            get
            {
                // A new command is built on every get. Its enabled state is re-read through
                // CommandManager, which is why SendTest invalidates it by hand.
                return new NeatView.Misc.DelegateCommand(new System.Action(this.SendTest), new System.Func<System.Boolean>(this.CanSendTest));
            }
        }

        public System.Windows.Input.ICommand OpenAppPasswordsCommand
        {
            get
            {
                return new NeatView.Misc.DelegateCommand(new System.Action(OpenAppPasswords), null);
            }
        }

        public EmailNotificationsSettingsVm(): base()
        {
            // The order matters: the first entry is the fallback in SelectedProvider. A preset
            // gives 587 with SSL on; the custom entry leaves every field null so that selecting it
            // copies nothing.
            this.providers = new System.Collections.Generic.List<EmailNotificationsSettingsVm.EmailProviderInfo>()
            {
                new global::CalvaLix.ViewModels.Settings.EmailNotificationsSettingsVm.EmailProviderInfo(e.fd(1462466110), e.fd(1462440454), (System.Int32?)587, (System.Boolean?)true),
                new global::CalvaLix.ViewModels.Settings.EmailNotificationsSettingsVm.EmailProviderInfo(e.fd(1462440467), null, (System.Int32?)null, (System.Boolean?)null)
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
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            try
            {
                try
                {
                    // The SMTP send runs off the UI thread so the settings page stays responsive.
                    // The await returns to the UI context before any dialog is shown.
                    await System.Threading.Tasks.Task.Run(new System.Action(this.SendTestEmail));
                    NeatView.ViewModels.TextMessageDialogViewModel message = new NeatView.ViewModels.TextMessageDialogViewModel(CalvaLix.Common.Localization.Loc.Get(e.fd(1462440544)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    await CalvaLix.Common.Helpers.OverlayHelper.GetGlobalOverlay().ShowDialog(new NeatView.ViewModels.TitledDialogViewModel(message), false, null, true, false, new System.Windows.Thickness());
                }
                catch (System.Exception ex)
                {
                    // The exception message is passed as a format argument to the localized error
                    // text, so the user sees the SMTP failure reason.
                    NeatView.ViewModels.TextMessageDialogViewModel errorMessage = new NeatView.ViewModels.TextMessageDialogViewModel(CalvaLix.Common.Localization.Loc.Get(e.fd(1462440532), ex.Message), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    await CalvaLix.Common.Helpers.OverlayHelper.GetGlobalOverlay().ShowDialog(new NeatView.ViewModels.TitledDialogViewModel(errorMessage), false, null, true, false, new System.Windows.Thickness());
                }
            }
            finally
            {
                // Runs only after the result dialog has been awaited, so the button stays disabled
                // while that dialog is open.
                this.IsSending = false;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        private System.Boolean CanSendTest()
        {
            // The password, host and sender are not checked here. A send with missing values fails
            // inside SendTest and is reported through the error dialog.
            return !System.String.IsNullOrWhiteSpace(this.Username) && !System.String.IsNullOrWhiteSpace(this.Recipient) && !this.IsSending;
        }

        private void SendTestEmail()
        {
            CalvaLix.Services.Notifications.Implementation.EmailNotificationService.SendTest(this.Settings);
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
            private readonly System.String name;

            private readonly System.String host;

            private readonly System.Nullable<System.Int32> port;

            private readonly System.Nullable<System.Boolean> enableSsl;

            public System.String Name
            {
                get
                {
                    return this.name;
                }
            }

            public System.String Host
            {
                get
                {
                    return this.host;
                }
            }

            public System.Nullable<global::System.Int32> Port
            {
                get
                {
                    return this.port;
                }
            }

            public System.Nullable<global::System.Boolean> EnableSsl
            {
                get
                {
                    return this.enableSsl;
                }
            }

            public override System.String ToString()
            {
                // The combo box displays the name through this override.
                return this.Name;
            }

            public EmailProviderInfo(System.String name, System.String host, System.Nullable<System.Int32> port, System.Nullable<System.Boolean> enableSsl): base()
            {
                this.name = name;
                this.host = host;
                this.port = port;
                this.enableSsl = enableSsl;
            }
        }
    }
}
