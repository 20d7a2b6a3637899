/*
 * Settings for notifying through a local program: Enabled reads as off until it is set, and each
 * setter stores its value and raises OnPropertyChanged.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    public class SettingsLocalAppNotifications : SettingsBase
    {
        private bool? _enabled;
        private string _path;
        private string _arguments;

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
        /// Path and Arguments have no defaults and return null until set; they are stored exactly
        /// as given, with no checks.
        /// </summary>
        public string Path
        {
            set
            {
                _path = value;
                OnPropertyChanged();
            }

            get
            {
                return _path;
            }
        }

        public string Arguments
        {
            set
            {
                _arguments = value;
                OnPropertyChanged();
            }

            get
            {
                return _arguments;
            }
        }
    }
}
