namespace NeatView.Views
{
    /// <summary>
    /// Shows a piece of another view as it is, for example at full screen.
    /// </summary>
    public partial class RawContentDialog
    {
        public RawContentDialog()
        {
            InitializeComponent();
        }
    }
}
