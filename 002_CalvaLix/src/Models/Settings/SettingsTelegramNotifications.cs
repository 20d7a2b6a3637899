/*
 * Telegram notification settings: Enabled reads as off until set, and the four string fields
 * return null until assigned. Each setter stores its value and raises OnPropertyChanged without
 * checking the value or comparing it with the old one.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    public class SettingsTelegramNotifications : SettingsBase
    {
        private bool? _enabled;
        private string _botToken;
        private string _userId;
        private string _firstName;
        private string _userName;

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
        /// UserId is typed as a string, so the id is kept as text rather than a number; none of
        /// these string fields has a default.
        /// </summary>
        public string BotToken
        {
            set
            {
                _botToken = value;
                OnPropertyChanged();
            }

            get
            {
                return _botToken;
            }
        }

        public string UserId
        {
            set
            {
                _userId = value;
                OnPropertyChanged();
            }

            get
            {
                return _userId;
            }
        }

        public string FirstName
        {
            set
            {
                _firstName = value;
                OnPropertyChanged();
            }

            get
            {
                return _firstName;
            }
        }

        public string UserName
        {
            set
            {
                _userName = value;
                OnPropertyChanged();
            }

            get
            {
                return _userName;
            }
        }
    }
}
