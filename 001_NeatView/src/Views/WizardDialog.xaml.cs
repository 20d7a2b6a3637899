using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views;
internal partial class WizardDialog  {
    /// <summary>
    /// DataContext is set before InitializeComponent, so bindings resolve on load.
    /// </summary>
    internal WizardDialog(WizardDialogViewModel vm) {
        DataContext = vm;
        InitializeComponent();
    }
}
