namespace NeatView.Views
{
    /// <summary>
    /// Tells of an error, and offers to send the log where the app can.
    /// </summary>
    public partial class ErrorMessageDialog
    {
        public ErrorMessageDialog()
        {
            InitializeComponent();
        }
    }
}
