namespace NeatView.Views
{
    /// <summary>
    /// Shows that work is going on, with a cancel button where it may be cancelled.
    /// </summary>
    public partial class BusyDialog
    {
        public BusyDialog()
        {
            InitializeComponent();
        }
    }
}
