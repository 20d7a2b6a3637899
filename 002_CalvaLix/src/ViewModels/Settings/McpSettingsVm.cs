/*
 * Backs a settings page for a local MCP server. It reads and writes the enabled and write-enabled
 * flags in a SettingsMcp object, derives status from the shared HTTP server's port, and builds
 * paste-ready client setups from the bridge's API URL and token. Commands copy these texts, open a
 * connect dialog, or rotate the token after a yes/no prompt. The dialog's password box is filled
 * by code on load, after rotation, and after reloads or toggles. The language handler attached on
 * load is detached on closing, so those two overrides must stay paired.
 */
namespace CalvaLix.ViewModels.Settings
{
    using NeatView.Controls;
    using NeatView.Misc;
    using NeatView.ViewModels;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CalvaLix.Common.Helpers;
    using CalvaLix.Common.Localization;
    using CalvaLix.Models.Settings;
    using CalvaLix.Misc;
    using CalvaLix.ViewModels.Mcp;
    using CalvaLix.Views.Settings;

    public class McpSettingsVm : SettingsPageDialogViewModel<McpSettingsDlg, SettingsMcp>
    {
        public McpSettingsVm()
        {
        }

        public override string Title => Loc.Get("McpServerTitle");

        public override object Icon => FlatIcon.Get("PlugConnect");

        /// <summary>
        /// A missing port is read as the server not listening yet.
        /// </summary>
        public bool IsRunning => RalroRel.HttpServer.HttpServer.Port.HasValue;

        public string StatusText
        {
            get
            {
                // The host flag is checked first, so a disabled host reports Stopped even while a
                // port is still set. An enabled host without a port reports Starting.
                if (!CalvaLixMcpHost.Enabled) return Loc.Get("McpStatusStopped");
                if (!IsRunning) return Loc.Get("McpStatusStarting");
                return Loc.Get("McpStatusRunning");
            }
        }

        public bool Enabled
        {
            get => Settings.Enabled;
            set
            {
                if (Settings.Enabled == value) return;
                Settings.Enabled = value;
                // Only switching on touches the launcher. Switching off leaves it installed.
                if (value) McpLauncher.EnsureInstalled();
                // Status and both client setups depend on this flag, so they are raised together.
                // The token box is refreshed later through the dispatcher.
                this.RaisePropertyChanged(() => Enabled);
                this.RaisePropertyChanged(() => StatusText);
                this.RaisePropertyChanged(() => ClaudeCodeCommand);
                this.RaisePropertyChanged(() => DesktopConfig);
                RefreshTokenBoxSoon();
            }
        }

        public bool WriteEnabled
        {
            get => Settings.WriteEnabled;
            set
            {
                if (Settings.WriteEnabled == value) return;
                Settings.WriteEnabled = value;
                this.RaisePropertyChanged(() => WriteEnabled);
            }
        }

        public string ClaudeCodeCommand => "claude mcp add --transport http calvalix " + McpBridge.ApiUrl + "/rpc --header " + TokenArgument;

        public string DesktopConfig =>
            "{ \"mcpServers\": { \"calvalix\": { \"type\": \"http\", \"url\": \"" + (McpBridge.ApiUrl + "/rpc").Replace("127.0.0.1", "localhost") + "\", \"headers\": { \"X-MCP-Token\": \"" + McpBridge.Token + "\" } } } }";

        /// <summary>
        /// The quotes keep "X-MCP-Token: token" together as a single shell argument.
        /// </summary>
        private static string TokenArgument => "\"X-MCP-Token: " + McpBridge.Token + "\"";

        public ICommand CopyClaudeCodeCommand => new DelegateCommand(() => CopyText(ClaudeCodeCommand));

        public ICommand CopyDesktopConfigCommand => new DelegateCommand(() => CopyText(DesktopConfig));

        public ICommand ConnectAssistantCommand => new DelegateCommand(async () =>
        {
            McpLauncher.EnsureInstalled();
            McpConnectDialogViewModel dlg = new McpConnectDialogViewModel().BuildUp();
            using (SubDialogOverlay o = OverlayHelper.GetDialogsOverlay()?.Create())
            {
                // With no overlay available, nothing is shown.
                if (o != null) await o.ShowDialog(new TitledDialogViewModel(dlg, true));
            }
        });

        public ICommand CopyTokenCommand => new DelegateCommand(() => CopyText(McpBridge.Token));

        public ICommand RotateTokenCommand => new DelegateCommand(async () =>
        {
            TextMessageDialogViewModel dlg = new TextMessageDialogViewModel(Loc.Get("RotateMcpTokenQuestion"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            using (SubDialogOverlay o = OverlayHelper.GetDialogsOverlay()?.Create())
            {
                // With no overlay, the question is never asked and the token stays as it is.
                if (o == null) return;
                await o.ShowDialog(new TitledDialogViewModel(dlg, true));
            }
            // Only an explicit Yes rotates the token.
            if (dlg.Result != MessageBoxResult.Yes) return;
            McpBridge.RotateToken();
            RefreshTokenBox();
        });

        protected override System.Threading.Tasks.Task OnLoaded()
        {
            RefreshTokenBox();
            Loc.Current.PropertyChanged += OnLanguageChanged;
            return base.OnLoaded();
        }

        protected override System.Threading.Tasks.Task OnReLoaded()
        {
            RefreshTokenBoxSoon();
            return base.OnReLoaded();
        }

        protected override System.Threading.Tasks.Task OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            Loc.Current.PropertyChanged -= OnLanguageChanged;
            return base.OnClosing(args);
        }

        private void OnLanguageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => StatusText);
        }

        private void RefreshTokenBox()
        {
            // PasswordBox.Password is not bindable, so it is set directly. Without a dialog this
            // does nothing.
            if (Dialog?.TokenBox != null) Dialog.TokenBox.Password = McpBridge.Token;
        }

        private void RefreshTokenBoxSoon()
        {
            PasswordBox box = Dialog?.TokenBox;
            if (box == null) return;
            // The refresh is queued at Loaded priority so it runs after pending loading work on
            // the box's thread.
            box.Dispatcher.BeginInvoke(new Action(RefreshTokenBox), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private static void CopyText(string text)
        {
            // Clipboard errors are swallowed, so a failed copy does nothing.
            try { Clipboard.SetText(text); }
            catch (Exception) { }
        }
    }
}
