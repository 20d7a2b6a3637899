/*
 * General application settings: each setter stores its value and raises OnPropertyChanged from
 * SettingsBase, and the getters turn unset (null) backing fields into defaults. Window geometry is
 * exposed as nullable so callers can tell a saved position from none.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    public class SettingsCommon : SettingsBase
    {
        private string _skin;
        private string _language;
        /// <summary>
        /// Nullable backing fields mark values that were never set; the bool getters map null to
        /// false, except AutoUpdates and ShowUpdateDetails, which read as true.
        /// </summary>
        private bool? _minimizeToTray;
        private bool? _autoUpdates;
        private bool? _showUpdateDetails;
        private bool? _autoStart;
        private bool? _autoChangeTheme;
        private string _lastUsedVersion;

        /// <summary>
        /// These stay nullable through the public properties too, so a fresh settings object
        /// reports no saved window placement rather than a zero position or size.
        /// </summary>
        private double? _mainWindowLeft;
        private double? _mainWindowTop;
        private double? _mainWindowWidth;
        private double? _mainWindowHeight;
        private bool? _mainWindowIsMaximized;
        public string Skin
        {
            set
            {
                _skin = value;
                OnPropertyChanged();
            }
            // The first read stores the default skin in the field without raising a change event,
            // so later reads return that stored value.
            get => _skin ?? (_skin = CalvaLix.Languages.Constants.SkinRoyale);
        }

        public string Language
        {
            set
            {
                // Assigning the current language is ignored and raises no event; the other
                // setters, apart from LastUsedVersion, notify even when the value has not changed.
                if (value == _language)
                    return;

                _language = value;
                OnPropertyChanged();
            }
            get => _language ?? (_language = CalvaLix.Languages.Constants.LanguagesNameEnglish);
        }

        public bool MinimizeToTray
        {
            set
            {
                _minimizeToTray = value;
                OnPropertyChanged();
            }
            get => _minimizeToTray ?? false;
        }

        public bool AutoStart
        {
            set
            {
                _autoStart = value;
                OnPropertyChanged();
            }
            get => _autoStart ?? false;
        }

        public bool AutoUpdates
        {
            // An unset value reads as true, so automatic updates are on until the user turns them
            // off.
            get => _autoUpdates ?? true;
            set
            {
                _autoUpdates = value;
                OnPropertyChanged();
            }
        }

        public bool ShowUpdateDetails
        {
            get => _showUpdateDetails ?? true;
            set
            {
                _showUpdateDetails = value;
                OnPropertyChanged();
            }
        }

        public bool AutoChangeTheme
        {
            set
            {
                _autoChangeTheme = value;
                OnPropertyChanged();
            }
            get => _autoChangeTheme ?? false;
        }

        public double? MainWindowLeft
        {
            get => _mainWindowLeft;
            set
            {
                _mainWindowLeft = value;
                OnPropertyChanged();
            }
        }

        public double? MainWindowTop
        {
            get => _mainWindowTop;
            set
            {
                _mainWindowTop = value;
                OnPropertyChanged();
            }
        }

        public double? MainWindowWidth
        {
            get => _mainWindowWidth;
            set
            {
                _mainWindowWidth = value;
                OnPropertyChanged();
            }
        }

        public double? MainWindowHeight
        {
            get => _mainWindowHeight;
            set
            {
                _mainWindowHeight = value;
                OnPropertyChanged();
            }
        }

        public bool? MainWindowIsMaximized
        {
            get => _mainWindowIsMaximized;
            set
            {
                _mainWindowIsMaximized = value;
                OnPropertyChanged();
            }
        }

        public string LastUsedVersion
        {
            get => _lastUsedVersion;
            set
            {
                // Same rule as Language: an unchanged value returns early, so no change event
                // fires.
                if (value == _lastUsedVersion)
                    return;

                _lastUsedVersion = value;
                OnPropertyChanged();
            }
        }
    }
}
