using System.Windows.Controls;
using NeatView.ViewModels;
using System.Windows;

namespace NeatView.Views;

public partial class TextMessageBoxDialog {
    /// <summary>
    /// Uses the given text message view model as DataContext, set before the XAML loads.
    /// </summary>
    public TextMessageBoxDialog(TextMessageDialogViewModel vm) {
        DataContext = vm;
        InitializeComponent();
    }
}
