using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views;

public partial class SettingsTabView {

    public SettingsTabView(SettingsPageViewModel viewModel) {
        // Dx keeps a typed reference to the same view model as DataContext.
        DataContext = Dx = viewModel;
        
        InitializeComponent();
    }
    public SettingsPageViewModel Dx { get; private set; }
   
}
