using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using CalvaLix.Common.Localization;
using CalvaLix.Models.Settings;
using CalvaLix.Services.StatusServer;
using CalvaLix.Views.Settings;
using NeatView.Controls;
using NeatView.Misc;

namespace CalvaLix.ViewModels.Settings
{
    public class HttpServerSettingsVm : SettingsPageDialogViewModel<HttpServerSettingsDlg, SettingsHttpServer>
    {
        private IStatusServerService statusServer;

        public IStatusServerService StatusServer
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

        public override string Title
        {
            get
            {
                return Loc.Get(e.fd(1462440669));
            }
        }

        public override object Icon
        {
            get
            {
                return FlatIcon.Get(e.fd(1462440637));
            }
        }

        public string Url
        {
            get
            {
                return this.StatusServer?.Url;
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
                this.RaisePropertyChanged(() => this.Enabled);
                this.RaisePropertyChanged(() => this.IsRunning);
                this.RaisePropertyChanged(() => this.Url);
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
                // Skipping equal values avoids a notification loop if the view writes the password
                // back on change.
                if (this.Settings.Password == value)
                {
                    return;
                }
                this.Settings.Password = value;
                this.RaisePropertyChanged(() => this.Password);
            }
        }

        public bool IsRunning
        {
            get
            {
                // When no service is attached, this reports not running rather than throwing.
                return this.StatusServer?.IsRunning ?? false;
            }
        }

        public ICommand OpenUrlCommand
        {
            get
            {
                return new DelegateCommand(this.OpenUrl, this.CanOpenUrl);
            }
        }

        protected override Task OnLoaded()
        {
            if (this.StatusServer != null)
            {
                // The subscription is paired with the removal in OnClosing. Without that removal
                // the service would keep this page alive and keep raising refreshes into it.
                this.StatusServer.StateChanged += this.OnStateChanged;
            }
            return base.OnLoaded();
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            if (this.StatusServer != null)
            {
                // Removing a new delegate works because delegate equality compares target and
                // method, so it matches the one added in OnLoaded.
                this.StatusServer.StateChanged -= this.OnStateChanged;
            }
            return base.OnClosing(args);
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // StateChanged may be raised from a worker thread. Property notifications and command
            // requery are marshalled to the UI thread.
            GuiUtils.Invoke(this.RefreshState, true);
        }

        private void OpenUrl()
        {
            string url = this.Url;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                // Starting the URL opens it through the shell's default browser. Any failure is
                // swallowed, so the click simply does nothing.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        private bool CanOpenUrl()
        {
            return !string.IsNullOrEmpty(this.Url);
        }

        private void RefreshState()
        {
            this.RaisePropertyChanged(() => this.Url);
            this.RaisePropertyChanged(() => this.IsRunning);
            // The open command's enabled state depends on Url, so it is re-queried whenever the
            // server state changes.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
