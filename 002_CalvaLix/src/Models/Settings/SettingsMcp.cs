using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    /// <summary>
    /// Persisted MCP switches. Both read as off until set.
    /// </summary>
    public class SettingsMcp : SettingsBase
    {
        private bool? _enabled;
        private bool? _writeEnabled;

        /// <summary>
        /// CalvaLixMcpHost reads this on every call, so a change applies without a restart.
        /// </summary>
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
        ///     Read-only vs. read-write MCP. Off by default; a null value reads as Off.
        /// </summary>
        public bool WriteEnabled
        {
            set
            {
                _writeEnabled = value;
                OnPropertyChanged();
            }

            get
            {
                return _writeEnabled ?? false;
            }
        }
    }
}
