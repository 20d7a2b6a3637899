/*
 * Forces the main window's Title binding to re-read its source; a missing application, window or
 * binding makes it a no-op.
 */
using System.Windows;
using System.Windows.Data;

namespace NeatView.Extent
{
    public static class MiscExtensions
    {
        public static void UpdateWindowTitle(this Application app)
        {
            BindingExpression bindingExpression = app?.MainWindow?.GetBindingExpression(Window.TitleProperty);
            bindingExpression?.UpdateTarget();
        }
    }
}
