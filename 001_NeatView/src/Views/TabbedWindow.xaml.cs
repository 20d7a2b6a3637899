using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>
    /// A window of tabs with a tray icon; TabSelectedCommand hears which tab's dialog is shown.
    /// </summary>
    public partial class TabbedWindow
    {
        public TabbedWindow()
        {
            InitializeComponent();
        }

        public void Init(TabbedWindowViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.OnMainWindowInit(this);
            Loaded += (_, e) => viewModel.LoadedCommand.Execute(e);
            Closed += (_, _) => viewModel.ClosedCommand.Execute(null);
            TabControl.SelectionChanged += (_, _) => viewModel.TabSelectedCommand.Execute(TabControl.SelectedContent as DialogViewModel);
        }
    }
}
