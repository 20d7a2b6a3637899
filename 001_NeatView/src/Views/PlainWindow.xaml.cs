using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>
    /// The main window: the main menu on the left, the overlay that shows the pages beside it, and
    /// the popup and dialog layers over both.
    /// </summary>
    public partial class PlainWindow
    {
        public PlainWindow()
        {
            InitializeComponent();
        }

        public void Init(PlainWindowViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.OnMainWindowInit(this);
            Loaded += (_, e) => viewModel.LoadedCommand.Execute(e);
            Closed += (_, _) => viewModel.ClosedCommand.Execute(null);
        }
    }
}
