using CalvaLix.Common.Helpers;

namespace CalvaLix.ViewModels.Settings
{
    public partial class EmailNotificationsSettingsVm
    {
        /// <summary>Opens the page where a Google account makes an app password for SMTP.</summary>
        private void OpenAppPasswords()
        {
            BrowserHelpers.OpenWebsite("https://myaccount.google.com/apppasswords");
        }
    }
}
