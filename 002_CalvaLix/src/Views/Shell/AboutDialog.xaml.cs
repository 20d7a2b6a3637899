namespace CalvaLix.Views.Shell
{
    /// <summary>
    /// The app's name, version, tagline and website.
    /// </summary>
    public partial class AboutDialog
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
