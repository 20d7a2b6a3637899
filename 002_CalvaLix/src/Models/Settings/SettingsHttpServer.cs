/*
 * HTTP server settings that raise OnPropertyChanged on every assignment; unset fields read as a
 * disabled server, preferred port 0 and a null password.
 */
using CalvaLix.Common.Models;

namespace CalvaLix.Models.Settings
{
    public class SettingsHttpServer : SettingsBase
    {
        private bool? _enabled;
        private int? _preferredPort;
        private string _password;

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

        public int PreferredPort
        {
            set
            {
                _preferredPort = value;
                OnPropertyChanged();
            }

            get
            {
                // An unset port reads as 0, so through this property a stored 0 cannot be told
                // apart from a value that was never set.
                return _preferredPort ?? 0;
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
    }
}
