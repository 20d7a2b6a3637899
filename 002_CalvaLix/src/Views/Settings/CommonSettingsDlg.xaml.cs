/*
 * The code-behind only loads the page's XAML through InitializeComponent.
 */
namespace CalvaLix.Views.Settings
{
    public partial class CommonSettingsDlg
    {
        public CommonSettingsDlg()
        {
            InitializeComponent();
        }
    }
}
