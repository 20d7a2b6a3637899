/*
 * Adds an attached Command property that runs on a ListView double-click. Setting the command
 * subscribes to MouseDoubleClick, and clearing it unsubscribes. On a double-click, the handler
 * walks up the visual tree from the clicked element to its ListViewItem and runs the command with
 * that item's Content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NeatView.Controls;

public static class ListViewDoubleClick
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ListViewDoubleClick),
            new PropertyMetadata(null, OnCommandChanged));

    public static ICommand GetCommand(DependencyObject obj)
    {
        return (ICommand)obj.GetValue(CommandProperty);
    }

    public static void SetCommand(DependencyObject obj, ICommand value)
    {
        obj.SetValue(CommandProperty, value);
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListView listView)
            return;

        if (e.NewValue is ICommand)
        {
            // Removing before adding keeps the handler attached once when the command is replaced.
            listView.MouseDoubleClick -= OnMouseDoubleClick;
            listView.MouseDoubleClick += OnMouseDoubleClick;
        }
        else
        {
            listView.MouseDoubleClick -= OnMouseDoubleClick;
        }
    }

    private static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var listView = sender as ListView;
        var source = e.OriginalSource as DependencyObject;

        // Double-clicks on headers or empty space find no ListViewItem and do nothing.
        while (source != null && source is not ListViewItem)
        {
            source = System.Windows.Media.VisualTreeHelper.GetParent(source);
        }

        if (source is ListViewItem listViewItem)
        {
            // The command is read at click time, so later changes to the property take effect
            // immediately.
            var command = GetCommand(listView);
            if (command != null && command.CanExecute(listViewItem.Content))
            {
                command.Execute(listViewItem.Content);
            }
        }
    }
}
