namespace CalvaLix.ViewModels.Settings
{
    public class HttpServerSettingsVm : SettingsPageDialogViewModel<CalvaLix.Views.Settings.HttpServerSettingsDlg, CalvaLix.Models.Settings.SettingsHttpServer>
    {
        private CalvaLix.Services.StatusServer.IStatusServerService statusServer;

        public CalvaLix.Services.StatusServer.IStatusServerService StatusServer
        {
            get
            {
                return this.statusServer;
            }
            set
            {
                this.statusServer = value;
            }
        }

        public override System.String Title
        {
            get
            {
                return CalvaLix.Common.Localization.Loc.Get(e.fd(1462440669));
            }
        }

        public override System.Object Icon
        {
            get
            {
                return NeatView.Controls.FlatIcon.Get(e.fd(1462440637));
            }
        }

        public System.String Url
        {
            get
            {
                return this.StatusServer?.Url;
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
                // Returns early when the value is unchanged, so the server is not restarted by
                // redundant binding writes.
                if (this.Settings.Enabled == value)
                {
                    return;
                }
                this.Settings.Enabled = value;
                // Settings are stored before ApplySettings so the service reads the new flag. Url
                // and IsRunning are refreshed after it, once the service has acted on the change.
                this.StatusServer?.ApplySettings();
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.Enabled));
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.IsRunning));
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Url));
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
                // Skipping equal values avoids a notification loop if the view writes the password
                // back on change.
                if (this.Settings.Password == value)
                {
                    return;
                }
                this.Settings.Password = value;
                ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Password));
            }
        }

        public System.Boolean IsRunning
        {
            get
            {
                // When no service is attached, this reports not running rather than throwing.
                return this.StatusServer?.IsRunning ?? false;
            }
        }

        public System.Windows.Input.ICommand OpenUrlCommand
        {
            get
            {
                return new NeatView.Misc.DelegateCommand(new System.Action(this.OpenUrl), new System.Func<System.Boolean>(this.CanOpenUrl));
            }
        }

        protected override System.Threading.Tasks.Task OnLoaded()
        {
            if (this.StatusServer != null)
            {
                // The subscription is paired with the removal in OnClosing. Without that removal
                // the service would keep this page alive and keep raising refreshes into it.
                this.StatusServer.StateChanged += new System.EventHandler(this.OnStateChanged);
            }
            return base.OnLoaded();
        }

        protected override System.Threading.Tasks.Task OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            if (this.StatusServer != null)
            {
                // Removing a new delegate works because delegate equality compares target and
                // method, so it matches the one added in OnLoaded.
                this.StatusServer.StateChanged -= new System.EventHandler(this.OnStateChanged);
            }
            return base.OnClosing(args);
        }

        private void OnStateChanged(System.Object sender, System.EventArgs args)
        {
            // StateChanged may be raised from a worker thread. Property notifications and command
            // requery are marshalled to the UI thread.
            NeatView.Misc.GuiUtils.Invoke(new System.Action(this.RefreshState), true);
        }

        private void OpenUrl()
        {
            System.String url = this.Url;
            if (System.String.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                // Starting the URL opens it through the shell's default browser. Any failure is
                // swallowed, so the click simply does nothing.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        private System.Boolean CanOpenUrl()
        {
            return !System.String.IsNullOrEmpty(this.Url);
        }

        private void RefreshState()
        {
            ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.String>((System.Linq.Expressions.Expression <System.Func < System.String >>)(() => this.Url));
            ((GalaSoft.MvvmLight.ObservableObject)this).RaisePropertyChanged<System.Boolean>((System.Linq.Expressions.Expression <System.Func < System.Boolean >>)(() => this.IsRunning));
            // The open command's enabled state depends on Url, so it is re-queried whenever the
            // server state changes.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
