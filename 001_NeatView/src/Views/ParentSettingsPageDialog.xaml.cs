namespace NeatView.Views
{
    /// <summary>
    /// A settings section that holds the pages under it.
    /// </summary>
    public partial class ParentSettingsPageDialog
    {
        public ParentSettingsPageDialog()
        {
            InitializeComponent();
        }
    }
}
