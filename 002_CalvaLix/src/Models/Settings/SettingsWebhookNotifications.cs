/*
 * Webhook notification settings: Enabled reads as off until set, Url has no default, and Method
 * falls back to POST; every setter raises OnPropertyChanged.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    public class SettingsWebhookNotifications : SettingsBase
    {
        private bool? _enabled;
        private string _url;
        private string _method;

        public bool Enabled
        {
            set
            {
                _enabled = value;
                OnPropertyChanged();
            }

            get
            {
                return _enabled ?? false;
            }
        }

        /// <summary>
        /// Url returns null until assigned and is stored as given, with no format check here.
        /// </summary>
        public string Url
        {
            set
            {
                _url = value;
                OnPropertyChanged();
            }

            get
            {
                return _url;
            }
        }

        public string Method
        {
            set
            {
                // Any string is stored as given, including one that is not among the page's
                // choices.
                _method = value;
                OnPropertyChanged();
            }

            get
            {
                // An unset method reads as "POST", one of the page's choices, but the field stays null.
                return _method ?? "POST";
            }
        }
    }
}
