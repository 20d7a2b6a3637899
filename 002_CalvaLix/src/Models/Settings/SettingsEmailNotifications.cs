/*
 * Email notification settings: setters store the value and raise OnPropertyChanged, while getters
 * supply defaults for unset fields, namely Enabled off, the manual provider, port 587 and SSL on.
 * The connection and account strings have no default.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    public class SettingsEmailNotifications : SettingsBase
    {
        private bool? _enabled;
        private string _provider;
        private string _host;
        private int? _port;
        private bool? _enableSsl;
        private string _username;
        private string _password;
        private string _senderEmail;
        private string _recipient;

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

        public string Provider
        {
            set
            {
                _provider = value;
                OnPropertyChanged();
            }

            get
            {
                // The default provider is written into the field on first read, without raising a
                // change event, so from then on it looks like a stored value.
                return _provider ?? (_provider = CalvaLix.Languages.Constants.EmailNotificationProviderManual);
            }
        }

        /// <summary>
        /// Host, Username, Password, SenderEmail and Recipient return null until they are set, and
        /// nothing here checks their format.
        /// </summary>
        public string Host
        {
            set
            {
                _host = value;
                OnPropertyChanged();
            }

            get
            {
                return _host;
            }
        }

        public int Port
        {
            set
            {
                _port = value;
                OnPropertyChanged();
            }

            get
            {
                // Only a port that was never set gives 587; an explicitly stored 0 or any other
                // number is returned as is, because the getter checks for null, not for a range.
                return _port ?? 587;
            }
        }

        public bool EnableSsl
        {
            set
            {
                _enableSsl = value;
                OnPropertyChanged();
            }

            get
            {
                // SSL reads as on until it is set to false, so a fresh configuration pairs port
                // 587 with EnableSsl true.
                return _enableSsl ?? true;
            }
        }

        public string Username
        {
            set
            {
                _username = value;
                OnPropertyChanged();
            }

            get
            {
                return _username;
            }
        }

        public string Password
        {
            set
            {
                _password = value;
                OnPropertyChanged();
            }

            get
            {
                return _password;
            }
        }

        public string SenderEmail
        {
            set
            {
                _senderEmail = value;
                OnPropertyChanged();
            }

            get
            {
                return _senderEmail;
            }
        }

        public string Recipient
        {
            set
            {
                _recipient = value;
                OnPropertyChanged();
            }

            get
            {
                return _recipient;
            }
        }
    }
}
