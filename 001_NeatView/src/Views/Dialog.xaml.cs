/*
 * Hosts a dialog view model in a window. The window is owned by the main window when one can be
 * read, takes its style from a shared resource, and gets rounded corners through the DWM API once
 * loaded. Closing runs both ways: the window's Closing is handed to the view model, and the view
 * model's Closed event detaches the handler and closes the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using NeatView.ViewModels;

namespace NeatView.Views;

public partial class Dialog {

#region CONSTRUCTORS

    public enum DwmWindowCornerPreference {
        Default = 0,
        DoNotRound = 1,
        Round = 2,
        RoundSmall = 3,
    }
    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    public static extern int DwmSetWindowAttribute(IntPtr hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);

    public Dialog(DialogViewModel vm) {
        DataContext = vm;
        try {
            // If reading the main window throws, Owner stays null, and the check below centres the
            // window on screen instead.
            Owner = Application.Current.MainWindow;
        } catch {
            // ignored
        }

        Style = (Style)TryFindResource("SecondaryWindowStyle");
        InitializeComponent();
        vm.Closed += VmOnClosed;
        Closing += OnClosing;

        if (Owner == null)
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

        SubDialogOverlay.ShowStaticDialog(vm);
        
        Loaded += OnLoaded;
    }
    private void OnLoaded(object sender, RoutedEventArgs e) {
        // The handle is read on Loaded rather than in the constructor, because by then the window
        // has been created.
        SetRoundedCorners();
    }

    private void SetRoundedCorners() {
        try {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            var preference = (int)DwmWindowCornerPreference.Round;
            DwmSetWindowAttribute(hwnd, 33, ref preference, sizeof(int));
        } catch {
            // ignored
        }
    }

    private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
        (DataContext as DialogViewModel)?.CloseDialog(e);
    }

    /// <summary>
    /// DataContext is cleared before Close so that the Closing this raises reaches OnClosing with
    /// no view model, and its null-conditional call does nothing.
    /// </summary>
    private void VmOnClosed(object sender, EventArgs e) {
        ((DialogViewModel)DataContext).Closed -= VmOnClosed;
        DataContext = null;
        Close();
    }
    #endregion
}
