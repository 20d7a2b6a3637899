/*
 * Finds the ITabOverlay for an element: the element itself if it implements one, otherwise
 * whatever FindParent returns.
 */
namespace NeatView.Misc;

using System.Windows;

public static class CurrentTab
{
    public static ITabOverlay GetCurrentTabOverlay(DependencyObject obj)
    {
        if (obj is ITabOverlay iTabOverlay) return iTabOverlay;
        return obj.FindParent<ITabOverlay>();
    }
}
