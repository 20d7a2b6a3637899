using System.Windows;
using NeatView.Controls;
using NeatView.Views;

namespace CalvaLix.Common.Helpers
{
    /// <summary>
    /// Provides access to overlay controls from the main window.
    /// Use these when you need to show a popup dialog from within a view model
    /// or control inside a Window that does not itself host the overlay.
    /// </summary>
    public static class OverlayHelper
    {
        /// <summary>
        /// Both methods return null when there is no application or when the main window is not a
        /// PlainWindow.
        /// </summary>
        public static SubDialogOverlay GetGlobalOverlay()
        {
            var mainWindow = Application.Current?.MainWindow as PlainWindow;
            return mainWindow?.SubDialogOverlay;
        }

        public static DialogsControl GetDialogsOverlay()
        {
            var mainWindow = Application.Current?.MainWindow as PlainWindow;
            return mainWindow?.DialogsOverlay;
        }
    }
}
