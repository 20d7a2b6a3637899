/*
 * Declares one attached property, CommandsDataTemplate, holding a DataTemplate that defaults to
 * null; with no change callback, it only stores the template for whatever reads it.
 */
using System.Windows;

namespace NeatView.Extent;

public class TabControlExtensions
{
    public static readonly DependencyProperty CommandsDataTemplateProperty =
        DependencyProperty.RegisterAttached("CommandsDataTemplate", typeof(DataTemplate), typeof(TabControlExtensions),
            new PropertyMetadata(null));

    public static void SetCommandsDataTemplate(DependencyObject element, DataTemplate value)
    {
        element.SetValue(CommandsDataTemplateProperty, value);
    }

    public static DataTemplate GetCommandsDataTemplate(DependencyObject element)
    {
        return (DataTemplate)element.GetValue(CommandsDataTemplateProperty);
    }
}
