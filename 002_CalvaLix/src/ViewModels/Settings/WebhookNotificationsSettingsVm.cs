/*
 * Backs the webhook notifications settings page. Enabled, Url and Method read and write straight
 * through to the page's Settings model, and each setter raises its own change notification so
 * bound controls refresh. The test command calls WebhookChannel and sets IsSending for the length
 * of the call. It then reports success, or the exception message, in a modal text dialog on the
 * global overlay. It can run only while no test is in flight and Url holds non-blank text, and
 * WebhookChannel must be assigned before it runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Localization;
using CalvaLix.Models.Sites;
using CalvaLix.Models.Settings;
using CalvaLix.Services.Notifications.Implementation;
using CalvaLix.Views.Settings;

namespace CalvaLix.ViewModels.Settings {
    public class WebhookNotificationsSettingsVm : SettingsPageDialogViewModel<WebhookNotificationsSettingsDlg, SettingsWebhookNotifications> {

        #region constructors and destructor


      #endregion

        #region properties and indexers

      /// <summary>
      /// Backing store for IsSending; write it through the property so the change notification
      /// fires.
      /// </summary>
      private bool _isSending;

        /// <summary>
        /// The webhook notification service used by "Send test".
        /// </summary>
        public WebhookNotificationService? WebhookChannel { get; set; }

        public override string Title { get { return Loc.Get(LocKeys.Settings.Page_Webhook.Title); } }

        public override object Icon { get { return FlatIcon.Get("mail_1"); } }

        public bool Enabled {
            get { return Settings.Enabled; }
            set {
                Settings.Enabled = value;
                RaisePropertyChanged(() => Enabled);
            }
        }

        public string? Url {
            get { return Settings.Url; }
            set {
                Settings.Url = value;
                RaisePropertyChanged(() => Url);
            }
        }

        /// <summary>
        /// These are the fixed choices offered to the UI; the Method setter does not check that a
        /// value is one of them.
        /// </summary>
        public IReadOnlyList<string> AvailableMethods { get; } = new[] { "POST", "GET" };

        public string? Method {
            get { return Settings.Method; }
            set {
                Settings.Method = value;
                RaisePropertyChanged(() => Method);
            }
        }

        /// <summary>
        /// True while the test webhook is being sent.
        /// </summary>
        public bool IsSending {
            get { return _isSending; }
            private set {
                _isSending = value;
                RaisePropertyChanged(() => IsSending);
            }
        }

        #endregion

        #region methods

        public ICommand SendTestCommand {
            get {
                // Every read builds a fresh command. IsSending is raised before the await and
                // cleared in finally, so a failing send still leaves the command usable again. Any
                // exception thrown by SendTest is caught here instead of leaving the command.
                return new DelegateCommand(async () => {

                    try {
                        IsSending = true;
                        await WebhookChannel!.SendTest();
                        await ShowInfo(Loc.Get(LocKeys.Settings.Page_Webhook.Test_Sent), MessageBoxImage.Information);
                    } catch (Exception ex) {
                        // The exception message is passed as a format argument to the localized
                        // failure text.
                        await ShowInfo(Loc.Get(LocKeys.Settings.Page_Webhook.Test_Failed, ex.Message), MessageBoxImage.Error);
                    } finally {
                        IsSending = false;
                    }
                }, () => !IsSending && !string.IsNullOrWhiteSpace(Url));
            }
        }

        /// <summary>
        /// Wraps the text in a titled dialog with one OK button and the given icon, then hands it
        /// to the global overlay; the returned task is the overlay's ShowDialog task.
        /// </summary>
        private static Task ShowInfo(string message, MessageBoxImage image) {
            var dialog = new TextMessageDialogViewModel(message, MessageBoxButton.OK, image);
            return OverlayHelper.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(dialog, true));
        }

        /// <summary>
        /// Human-readable sample of the JSON body POSTed per event, shown as inline help.
        /// </summary>
        public string SamplePayload {
            // This is fixed help text; it is not built from the current Url or Method.
            get {
                return "POST § Content-Type: application/json\n\n" +
                    "{\n" +
                    "  \"event\": \"site_down\",\n" +
                    "  \"title\": \"Site DOWN: example\",\n" +
                    "  \"text\": \"Check failed\",\n" +
                    "  \"site\": { \"name\": \"example\", \"url\": \"https://example.com\" },\n" +
                    "  \"occurredAt\": \"2026-05-17T12:34:56Z\"\n" +
                    "}";
            }
        }

        #endregion
    }
}
