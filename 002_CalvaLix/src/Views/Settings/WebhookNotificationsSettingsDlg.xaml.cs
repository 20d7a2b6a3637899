/*
 * The code-behind only loads the XAML; the view model does all the work.
 */
namespace CalvaLix.Views.Settings
{
    public partial class WebhookNotificationsSettingsDlg
    {
        public WebhookNotificationsSettingsDlg()
        {
            InitializeComponent();
        }
    }
}
