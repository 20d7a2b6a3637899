using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views;
public partial class WizardDialog  {
    /// <summary>
    /// Wizard dialog window whose DataContext is the view model passed in.
    /// </summary>
    public WizardDialog(WizardDialogViewModel vm) {
        DataContext = vm;
        InitializeComponent();
    }
}
