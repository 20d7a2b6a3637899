/*
 * Declares two attached properties with static Get and Set pairs: ScrollBarSize, a long defaulting
 * to 0, and ShowOnTopOfContent, a bool defaulting to false.
 */
using System.Windows;

namespace NeatView.Extent;

public static class ScrollViewerExtensions
{
    /// <summary>
    /// Neither property registers a change callback, so setting one only stores the value; any
    /// effect comes from styles or code that read it.
    /// </summary>
    public static readonly DependencyProperty ScrollBarSizeProperty =
        DependencyProperty.RegisterAttached("ScrollBarSize", typeof(long), typeof(ScrollViewerExtensions),
            new PropertyMetadata(0L));

    public static void SetScrollBarSize(DependencyObject element, long value)
    {
        element.SetValue(ScrollBarSizeProperty, value);
    }

    public static long GetScrollBarSize(DependencyObject element)
    {
        return (long)element.GetValue(ScrollBarSizeProperty);
    }

    public static readonly DependencyProperty ShowOnTopOfContentProperty =
        DependencyProperty.RegisterAttached("ShowOnTopOfContent", typeof(bool), typeof(ScrollViewerExtensions),
            new PropertyMetadata(false));

    public static void SetShowOnTopOfContent(DependencyObject element, bool value)
    {
        element.SetValue(ShowOnTopOfContentProperty, value);
    }

    public static bool GetShowOnTopOfContent(DependencyObject element)
    {
        return (bool)element.GetValue(ShowOnTopOfContentProperty);
    }
}
