/*
 * The code-behind only builds its page from XAML; it has no handlers.
 */
namespace CalvaLix.Views.Settings
{
    public partial class DebugSettingsDlg
    {
        public DebugSettingsDlg()
        {
            InitializeComponent();
        }
    }
}
