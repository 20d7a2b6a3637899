/*
 * Backs the Telegram notifications settings dialog: it edits the enabled flag and bot token on
 * Settings, binds a chat user by reading the bot's getUpdates feed, and sends a test message
 * through TelegramChannel. Settings.UserId is the shared state: IsConnected, ConnectionStatus and
 * DisplayName all derive from it, so every change to it is followed by property-change events. The
 * IsConnecting and IsSending flags gate the commands while a request is in flight. The expected
 * order is to enter a token, connect once the user has messaged the bot, then send a test.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Localization;
using CalvaLix.Models.Settings;
using CalvaLix.Services.Notifications.Implementation;
using CalvaLix.Views.Settings;

namespace CalvaLix.ViewModels.Settings
{
    public class TelegramNotificationsSettingsVm : SettingsPageDialogViewModel<TelegramNotificationsSettingsDlg, SettingsTelegramNotifications>
    {
        /// <summary>
        /// One client is shared by all requests. A timeout raises TaskCanceledException, which the
        /// catch clauses in GetLatestUserId do not match, so it reaches ConnectAccount's general
        /// catch and shows the failure dialog.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        private bool isConnecting;

        private bool isSending;

        public TelegramNotificationsSettingsVm()
        {
        }

        /// <summary>
        /// Used only by SendTest, so it must be assigned before the test command can run.
        /// </summary>
        public TelegramNotificationService TelegramChannel { get; set; }

        public override string Title
        {
            get { return Loc.Get("TelegramNotifications"); }
        }

        public override object Icon
        {
            get { return FlatIcon.Get("fad_paper-plane"); }
        }

        public bool Enabled
        {
            get { return Settings.Enabled; }
            set
            {
                Settings.Enabled = value;
                RaisePropertyChanged(() => Enabled);
            }
        }

        public string BotToken
        {
            get { return Settings.BotToken; }
            set
            {
                // Changing the token invalidates the previously bound account.
                if (string.Equals(Settings.BotToken, value, StringComparison.Ordinal))
                {
                    // Comparison is ordinal and case-sensitive, so re-entering the same token
                    // keeps the bound account.
                    return;
                }

                // A new token clears the stored user, which turns IsConnected false.
                Settings.BotToken = value;
                Settings.UserId = null;
                Settings.FirstName = null;
                Settings.UserName = null;

                // All four derived properties change together because they read the fields cleared
                // above.
                RaisePropertyChanged(() => BotToken);
                RaisePropertyChanged(() => IsConnected);
                RaisePropertyChanged(() => ConnectionStatus);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        public bool IsConnected
        {
            // Only UserId decides the connected state; the name fields are not checked.
            get { return !string.IsNullOrEmpty(Settings.UserId); }
        }

        public bool IsConnecting
        {
            get { return isConnecting; }
            private set
            {
                isConnecting = value;
                RaisePropertyChanged(() => IsConnecting);
            }
        }

        public string ConnectionStatus
        {
            get { return IsConnected ? Loc.Get("TelegramAccountConnected") : Loc.Get("TelegramAccountNotConnected"); }
        }

        public string DisplayName
        {
            // For FirstName "Ann" and UserName "ann" this yields "Ann (ann)" prefixed as "Ann
            // (@ann)"; it is null while not connected.
            get { return IsConnected ? Settings.FirstName + " (@" + Settings.UserName + ")" : null; }
        }

        private async void ConnectAccount()
        {
            // Returns without touching the busy flag, so a blank token changes nothing.
            if (string.IsNullOrWhiteSpace(BotToken))
            {
                return;
            }

            // The busy flag disables ConnectCommand through CanConnect; InvalidateRequerySuggested
            // asks WPF to recheck command states now.
            IsConnecting = true;
            CommandManager.InvalidateRequerySuggested();

            try
            {
                (string UserId, (string FirstName, string UserName) User) sender = await GetLatestUserId(BotToken);

                // An empty id means no matching sender was found, so only the help dialog is shown
                // and nothing is stored.
                if (string.IsNullOrEmpty(sender.UserId))
                {
                    await OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(
                        new TextMessageDialogViewModel(Loc.Get("TelegramAccountConnectHelp"), MessageBoxButton.OK, MessageBoxImage.Information)));
                    return;
                }

                // The sender's fields are stored before the getMe call, so a failing lookup still
                // leaves the account connected.
                Settings.UserId = sender.UserId;
                Settings.FirstName = sender.User.FirstName;
                Settings.UserName = sender.User.UserName;

                // Best-effort lookup; any failure here is ignored.
                try
                {
                    // Each pattern returns its first match in the getMe response, which describes
                    // the bot itself.
                    string resp = await http.GetStringAsync(AppStrings.TelegramApiBase + BotToken + "/getMe");
                    string firstName = GetJsonStringValue(resp, @"""first_name"":""([^""]*)""");
                    string userName = GetJsonStringValue(resp, @"""username"":""([^""]*)""");

                    if (!string.IsNullOrEmpty(firstName))
                    {
                        Settings.FirstName = sender.User.FirstName ?? firstName;
                    }
                    // The username is filled from getMe only when the sender had none, because an
                    // unmatched optional group yields an empty string.
                    if (!string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(Settings.UserName))
                    {
                        Settings.UserName = "@" + userName;
                    }
                }
                catch
                {
                    // Ignored.
                }

                // Raised after all fields are set so the bound view shows the final name.
                RaisePropertyChanged(() => IsConnected);
                RaisePropertyChanged(() => ConnectionStatus);
                RaisePropertyChanged(() => DisplayName);

                await OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(
                    new TextMessageDialogViewModel(Loc.Get("TelegramAccountConnectSuccess"), MessageBoxButton.OK, MessageBoxImage.Information)));
            }
            catch (Exception)
            {
                // Any failure from getUpdates, a timeout or an error response lands here, after
                // which finally clears the busy flag.
                await OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(
                    new TextMessageDialogViewModel(Loc.Get("TelegramAccountConnectFailed"), MessageBoxButton.OK, MessageBoxImage.Error)));
            }
            finally
            {
                // Runs on every path, including the early return after the help dialog.
                IsConnecting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Pulls the most recent <c>from</c> whose <c>is_bot</c> flag is
        /// <c>false</c> off the latest <c>getUpdates</c> response.
        /// </summary>
        private static async Task<(string UserId, (string FirstName, string UserName) User)> GetLatestUserId(string botToken)
        {
            string resp;
            try
            {
                // A token that the API rejects makes GetStringAsync throw, so it is reported as a
                // failure, not as "no messages yet".
                resp = await http.GetStringAsync(AppStrings.TelegramApiBase + botToken + "/getUpdates");
            }
            catch (HttpRequestException)
            {
                // Network failures and error answers, such as a wrong token, reach the caller, which
                // shows the failure dialog and not the connect help.
                throw;
            }
            catch (IOException)
            {
                throw;
            }

            // Matches only a "from" object whose keys appear in exactly this order (id, is_bot
            // false, first_name, optional last_name, optional username), up to its first "}". Bot
            // senders and differently ordered keys are skipped.
            MatchCollection matches = Regex.Matches(resp, @"""from"":\{""id"":(\d+),""is_bot"":false,""first_name"":""([^""]*)"",?(?:""last_name"":""[^""]*"",?)?(?:""username"":""([^""]*)"")?.*?}");
            // No match returns all nulls, which the caller reads as "user has not messaged the
            // bot".
            if (matches.Count == 0)
            {
                return (null, (null, null));
            }

            // The last match in the response text is taken. For
            // "from":{"id":123,"is_bot":false,"first_name":"Ann","username":"ann"} the groups give
            // 123, Ann and ann.
            Match last = matches[matches.Count - 1];
            return (last.Groups[1].Value,
                    (last.Groups[2].Value,
                     last.Groups[3].Value));
        }

        /// <summary>
        /// Returns group 1 of the match, the value the pattern captures, or null when nothing
        /// matches.
        /// </summary>
        private static string GetJsonStringValue(string json, string pattern)
        {
            // Only the first match is used, so later occurrences of the same key are ignored.
            Match m = Regex.Match(json, pattern);
            if (!m.Success)
            {
                return null;
            }

            return m.Groups[1].Value;
        }

        /// <summary>
        /// Clears only the bound user; the bot token stays, so ConnectCommand is usable again right
        /// away.
        /// </summary>
        private void DisconnectAccount()
        {
            // Clearing the stored user_id puts the dialog back into the
            // "not connected" state.
            Settings.UserId = null;
            Settings.FirstName = null;
            Settings.UserName = null;
            RaisePropertyChanged(() => IsConnected);
            RaisePropertyChanged(() => ConnectionStatus);
            RaisePropertyChanged(() => DisplayName);
            // Rechecks commands so Disconnect and SendTest become disabled.
            CommandManager.InvalidateRequerySuggested();
        }

        public bool IsSending
        {
            get { return isSending; }
            private set
            {
                isSending = value;
                RaisePropertyChanged(() => IsSending);
            }
        }

        #region Commands

        public ICommand ConnectCommand
        {
            // A new command object is built on each read, combining the action with its CanExecute
            // check.
            get { return new DelegateCommand(ConnectAccount, CanConnect); }
        }

        public ICommand DisconnectCommand
        {
            get { return new DelegateCommand(DisconnectAccount, CanDisconnect); }
        }

        public ICommand SendTestCommand
        {
            get { return new DelegateCommand(SendTest, CanSendTest); }
        }

        #endregion

        #region Command methods

        private bool CanConnect()
        {
            // Blocks a second connect while one is running and requires a non-blank token.
            return !string.IsNullOrWhiteSpace(BotToken) && !IsConnecting;
        }

        private bool CanDisconnect()
        {
            return IsConnected;
        }

        private bool CanSendTest()
        {
            // Prevents overlapping tests and requires a bound user.
            return IsConnected && !IsSending;
        }

        private async void SendTest()
        {
            // Sets the busy flag before awaiting so the button disables during the request.
            IsSending = true;
            CommandManager.InvalidateRequerySuggested();

            try
            {
                // Any exception, including one from an unassigned TelegramChannel, goes to the
                // failure dialog, which puts ex.Message into the localized text.
                await TelegramChannel.SendTest(null);

                await OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(
                    new TextMessageDialogViewModel(Loc.Get("TelegramNotificationsTestSuccess"), MessageBoxButton.OK, MessageBoxImage.Information)));
            }
            catch (Exception ex)
            {
                await OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(
                    new TextMessageDialogViewModel(Loc.Get("TelegramNotificationsTestFailed", ex.Message), MessageBoxButton.OK, MessageBoxImage.Error)));
            }
            finally
            {
                // Cleared on both success and failure so the test can be retried.
                IsSending = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion
    }
}
