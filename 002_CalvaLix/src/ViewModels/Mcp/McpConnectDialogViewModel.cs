using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;
using CalvaLix.Common.Localization;
using CalvaLix.Misc;
using CalvaLix.Misc.Mcp.Clients;
using CalvaLix.Views.Mcp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalvaLix.ViewModels.Mcp
{
    /// <summary>
    /// Model for <see cref="McpConnectDlg"/>: lists every supported MCP client, connects/disconnects the
    /// selected one, and shows the appropriate instructions (automatic write vs. command vs. manual).
    /// </summary>
    public class McpConnectDialogViewModel : DialogViewModel<McpConnectDlg>
    {
        private McpClient _selected;
        private string _resultMessage;
        private bool _resultIsError;
        private bool _showManualSteps;

        public McpConnectDialogViewModel()
        {
            Clients = new ObservableCollection<McpClient>(McpClientCatalog.Build());
            // The catalog's first entry (installed clients first, then by rank) is preselected, or
            // null for an empty catalog.
            Selected = Clients.FirstOrDefault();
        }

        public override string Title => Loc.Get("McpConnect.Title");

        protected override ICommand EscCommand => CloseCommand;

        /// <summary>All supported MCP clients.</summary>
        public ObservableCollection<McpClient> Clients { get; }

        /// <summary>The client currently shown in the detail pane.</summary>
        public McpClient Selected
        {
            get => _selected;
            set
            {
                // Changing the client discards the previous client's result message and any
                // revealed manual steps, so a stale success or error never shows against another
                // client.
                _selected = value;
                _resultMessage = null;
                _resultIsError = false;
                _showManualSteps = false;
                // Raising every property is required because almost all the bindings are derived
                // from Selected and would otherwise show the old client.
                RaiseAll();
            }
        }

        /// <summary>Id of the selected client.</summary>
        public string SelectedId
        {
            get => Selected?.Id;
            set
            {
                // An unknown id is ignored and keeps the current selection, so the selection is
                // not cleared to null.
                McpClient match = Clients.FirstOrDefault(c => c.Id == value);
                if (match != null)
                    Selected = match;
            }
        }

        public bool IsAutomatic => Selected != null && Selected.SetupKind == McpSetupKind.WriteConfig;

        public bool IsCommand => Selected != null && Selected.SetupKind == McpSetupKind.RunCommand;

        public bool IsManual => Selected != null && Selected.SetupKind == McpSetupKind.FollowSteps;

        /// <summary>True when the numbered setup instructions should be shown (always for manual clients, on demand for automatic ones).</summary>
        public bool AreStepsVisible => IsManual || _showManualSteps;

        /// <summary>True when an automatic client's manual steps are still hidden and can be revealed.</summary>
        public bool CanShowManualSteps => IsAutomatic && !_showManualSteps;

        public IEnumerable<string> Steps => Selected != null ? Selected.Steps : new List<string>();

        public string Snippet => Selected?.Snippet;

        public string Command => Selected?.Command;

        public string ConfigPath => Selected?.ConfigPath;

        public bool HasConfigPath => !string.IsNullOrEmpty(Selected?.ConfigPath);

        public string ConfigPathLabel => HasConfigPath ? Loc.Get("McpConnect.ConfigFile", Selected.ConfigPath) : null;

        /// <summary>Whether the selected client is detected as installed.</summary>
        public bool IsSelectedInstalled => Selected != null && Selected.IsInstalled;

        /// <summary>The "not installed" hint, or <c>null</c> when the client is installed (or no client is selected).</summary>
        public string NotInstalledHint =>
            Selected != null && !Selected.IsInstalled && Selected.Id != "generic"
                ? Loc.Get("McpConnect.NotInstalled", Selected.DisplayName)
                : null;

        public bool HasNotInstalledHint => !string.IsNullOrEmpty(NotInstalledHint);

        /// <summary>True when there is a download/install page to offer for a client that isn't installed yet.</summary>
        public bool HasHomeUrl => !string.IsNullOrEmpty(Selected?.HomeUrl) && !IsSelectedInstalled;

        public string GetItLabel => Selected != null ? Loc.Get("McpConnect.GetIt", Selected.DisplayName) : null;

        /// <summary>
        /// Only automatic clients are checked against their config file; command and manual clients
        /// always report not connected.
        /// </summary>
        public bool IsConnected => IsAutomatic && McpConfigWriter.IsConnected(Selected);

        public string ConnectButtonLabel =>
            Selected != null ? Loc.Get(IsConnected ? "McpConnect.Reconnect" : "McpConnect.Connect", Selected.DisplayName) : null;

        public string AutoBody => Selected != null ? Loc.Get("McpConnect.Auto.Body", Selected.DisplayName) : null;

        public bool CanDisconnect => IsAutomatic && IsConnected;

        /// <summary>True when the command client's CLI was found on PATH (verification only; the user still runs the command).</summary>
        public bool IsCommandOnPath => IsCommand && ResolveOnPath(Selected.CommandExecutable) != null;

        public string CommandHint =>
            !IsCommand
                ? null
                : !IsCommandOnPath
                    ? Loc.Get("McpConnect.Command.NotOnPath", Selected.CommandExecutable, Selected.DisplayName)
                    : Loc.Get("McpConnect.Command.Hint");

        public string ResultMessage => _resultMessage;

        public bool HasResult => !string.IsNullOrEmpty(_resultMessage);

        public bool ResultIsError => _resultIsError;

        /// <summary>
        /// Each read returns a new command instance, so none of these commands keeps state between
        /// reads.
        /// </summary>
        public ICommand ConnectCommand => new DelegateCommand(OnConnect);

        public ICommand DisconnectCommand => new DelegateCommand(OnDisconnect);

        public ICommand CopySnippetCommand => new DelegateCommand(() => Copy(Snippet));

        public ICommand CopyCommandCommand => new DelegateCommand(() => Copy(Command));

        public ICommand OpenFolderCommand => new DelegateCommand(OnOpenFolder);

        public ICommand ShowManualStepsCommand => new DelegateCommand(OnShowManualSteps);

        public ICommand OpenHomeUrlCommand => new DelegateCommand(OnOpenHomeUrl);

        private void OnConnect()
        {
            if (!IsAutomatic)
                return;

            McpWriteResult res = McpConfigWriter.Connect(Selected);
            _resultMessage = res.Message;
            _resultIsError = !res.Succeeded;
            // A failed write reveals the manual steps, so the user can still finish the setup by
            // hand.
            if (!res.Succeeded)
                _showManualSteps = true;
            RaiseAll();
        }

        private void OnDisconnect()
        {
            McpWriteResult res = McpConfigWriter.Disconnect(Selected);
            _resultMessage = res.Message;
            _resultIsError = !res.Succeeded;
            RaiseAll();
        }

        private void OnOpenFolder()
        {
            string path = Selected?.ConfigPath;
            if (string.IsNullOrEmpty(path))
                return;

            // Select the config file in its folder when it exists; otherwise open the parent folder.
            try
            {
                if (File.Exists(path))
                {
                    // The /select switch makes Explorer highlight the file; the quotes keep paths
                    // with spaces as one argument.
                    Process.Start("explorer.exe", "/select,\"" + path + "\"");
                }
                else
                {
                    string dir = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(dir))
                        return;
                    // The folder is created so Explorer has something to open before the client
                    // has ever written its config.
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    Process.Start("explorer.exe", "\"" + dir + "\"");
                }
            }
            catch (Exception ex)
            {
                CalvaLixMcpHost.Log("[McpConnect] OpenFolder failed", ex);
            }
        }

        private void OnOpenHomeUrl()
        {
            try
            {
                if (!string.IsNullOrEmpty(Selected?.HomeUrl))
                    Process.Start(new ProcessStartInfo(Selected.HomeUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                CalvaLixMcpHost.Log("[McpConnect] OpenHomeUrl failed", ex);
            }
        }

        private void OnShowManualSteps()
        {
            _showManualSteps = true;
            RaiseAll();
        }

        /// <summary>
        /// Locates an executable on the current PATH (uses PATHEXT extensions on Windows), or <c>null</c>.
        /// </summary>
        private static string ResolveOnPath(string executable)
        {
            if (string.IsNullOrEmpty(executable))
                return null;

            try
            {
                // When PATHEXT is unset the usual Windows extensions are used; the leading empty
                // entry is dropped by RemoveEmptyEntries, so a bare name with no extension is
                // never tried.
                string[] pathExt = (Environment.GetEnvironmentVariable("PATHEXT") ?? ";.EXE;.CMD;.BAT;.COM").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                string[] dirs = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // PATH order wins over extension order, so for example "node.cmd" in an earlier
                // directory beats "node.exe" in a later one.
                foreach (string dir in dirs)
                foreach (string ext in pathExt)
                {
                    string candidate = Path.Combine(dir.Trim(), executable + ext);
                    if (File.Exists(candidate))
                        return candidate;
                }
            }
            catch (Exception)
            {
                // Verification only - never let a probe failure throw.
            }

            return null;
        }

        private static void Copy(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            try
            {
                Clipboard.SetText(text);
            }
            catch (Exception)
            {
                // Clipboard can be locked by another process.
            }
        }

        private void RaiseAll()
        {
            // An empty property name tells WPF bindings that every property of this object
            // changed.
            RaisePropertyChanged(string.Empty);
        }
    }
}
