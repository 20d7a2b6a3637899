/*
 * Returns the main window's popup overlay, or null when that window is not a TabbedWindow.
 */
using System.Windows;
using NeatView.ViewModels;
using NeatView.Views;

namespace NeatView.Misc
{
   public static class PopupService
   {
        public static PopupOverlay GetOverlay()
        {
            return (Application.Current.MainWindow as TabbedWindow)?.PopupOverlay;
        }           
    }   
}
