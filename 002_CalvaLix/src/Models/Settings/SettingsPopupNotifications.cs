/*
 * Popup notification settings. Unlike the other notification channels here, both Enabled and
 * PlaySound read as on until they are explicitly set to false, and every assignment raises
 * OnPropertyChanged.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    public class SettingsPopupNotifications : SettingsBase
    {
        private bool? _enabled;
        private bool? _playSound;

        public bool Enabled
        {
            set
            {
                _enabled = value;
                OnPropertyChanged();
            }

            get
            {
                return _enabled ?? true;
            }
        }

        public bool PlaySound
        {
            set
            {
                _playSound = value;
                OnPropertyChanged();
            }

            get
            {
                return _playSound ?? true;
            }
        }
    }
}
