/*
 * Sets the given prompt view model as DataContext, then loads the XAML.
 */
namespace NeatView.Views;
using System.Windows.Controls;
using System.Windows;
using ViewModels;
public partial class PromptDialog {
    public PromptDialog(PromptDialogViewModel vm) {
        DataContext = vm;
        InitializeComponent();
    }
}
