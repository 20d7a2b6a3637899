/*
 * Chooses a style for a menu entry: CombinedMenuItemStyle for a MenuItem whose IsCombined is true,
 * and MenuItemStyle for anything else, including null.
 */
namespace NeatView.Misc;

using System.Windows;
using System.Windows.Controls;

public class MenuItemStyleSelector : StyleSelector
{
    public Style MenuItemStyle { get; set; }
    public Style CombinedMenuItemStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        var menuItem = item as MenuItem;
        if (menuItem?.IsCombined == true) return CombinedMenuItemStyle;
        return MenuItemStyle;
    }
}
