namespace NeatView.Views
{
    /// <summary>
    /// A dialog under a title bar with its icon and, if asked, a close button.
    /// </summary>
    public partial class TitledDialog
    {
        public TitledDialog()
        {
            InitializeComponent();
        }
    }
}
