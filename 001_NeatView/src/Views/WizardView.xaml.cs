using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views;

public partial class WizardView {

    /// <summary>
    /// Wizard view whose bindings resolve against the view model given to the constructor.
    /// </summary>
    public WizardView(WizardViewModel viewModel) {
        DataContext = viewModel;
        InitializeComponent();
    }
    


}
