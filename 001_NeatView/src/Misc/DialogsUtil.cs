/*
 * Builds dialog view models for errors and information, and can show a text message as a modal
 * dialog. ShowErrorMessage hands the work to GuiUtils.Invoke, which calls Show on the UI thread.
 * Show places a TextMessageDialogViewModel in a Dialog window and reads the result back from the
 * view model. Error, ErrorV2 and Information only create view models and leave showing them to the
 * caller.
 */
using System;
using System.Windows;
using NeatView.ViewModels;
using NeatView.Views;

namespace NeatView.Misc
{
    public static class DialogsUtil
    {
        /// <summary>
        /// Shows an error message in a dialog with OK button.
        /// </summary>
        public static void ShowErrorMessage(string message)
        {
            // Invoke waits until the action has run, so this returns only after the dialog has
            // closed.
            GuiUtils.Invoke(() => Show(message, MessageBoxButton.OK, MessageBoxImage.Hand));
        }

        
        private static MessageBoxResult Show(string message, MessageBoxButton msButton, MessageBoxImage msImage)
        {
            
            var vm = new TextMessageDialogViewModel(message, msButton, msImage);
            var dlg = new Dialog(vm);
            // ShowDialog blocks until the window closes, so Result is read only after the dialog
            // has finished with the view model.
            dlg.ShowDialog();
            return vm.Result;
        }

        public static DialogViewModel Error(string content = null, string module = null)
        {
            return new ErrorMessageDialogViewModel(content, module);
        }

        public static DialogViewModel ErrorV2(Exception exception = null, string module = null)
        {
            return new ErrorMessageDialogViewModel(exception, module);
        }

        public static DialogViewModel Information(string content)
        {
            return new TextMessageDialogViewModel(content, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Wraps the given view model in a TitledDialogViewModel; the close button is off unless
        /// asked for.
        /// </summary>
        public static TitledDialogViewModel AsTitleDialog(this DialogViewModel dlg, bool showCloseButton = false)
        {
            return new TitledDialogViewModel(dlg, showCloseButton);
        }
    }
}
