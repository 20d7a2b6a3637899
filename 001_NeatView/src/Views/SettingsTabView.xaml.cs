using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views;

public partial class SettingsTabView {

    public SettingsTabView(SettingsPageViewModel viewModel) {
        // ViewModel keeps a typed reference to the same view model as DataContext.
        DataContext = ViewModel = viewModel;
        
        InitializeComponent();
    }
    public SettingsPageViewModel ViewModel { get; private set; }
   
}
