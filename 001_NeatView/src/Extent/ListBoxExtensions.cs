/*
 * Gives a ListBox a right-click menu for each item, built from a shared list of menu item
 * templates. Attaching a non-null list hooks the preview right-button event. On a right click over
 * an item, the handler closes any menu still open for that ListBox and selects only the clicked
 * item. It then opens a new ContextMenu whose items are copies of the templates, each carrying the
 * item's DataContext as its command parameter. The static _activeMenus map holds one menu per
 * ListBox, and its entry is removed when that menu closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;
using MenuItem = NeatView.Misc.MenuItem;

namespace NeatView.Extent
{
    /// <summary>
    /// ListBoxのExtension
    /// </summary>
    public static class ListBoxExtensions
    {
        /// <summary>
        /// 右クリックメニュー設定
        /// </summary>
        public static readonly DependencyProperty ItemsContextMenuProperty =
            DependencyProperty.RegisterAttached(
                "ItemsContextMenu",
                typeof(List<MenuItem>),
                typeof(ListBoxExtensions),
                new PropertyMetadata(null, PropertyChangedCallback)
            );

        /// <summary>
        /// ListBoxとメニューの管理
        /// </summary>
        private static readonly Dictionary<ListBox, ContextMenu> _activeMenus = new Dictionary<ListBox, ContextMenu>();

        /// <summary>
        /// 右クリックメニュー設定
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetItemsContextMenu(DependencyObject element, List<MenuItem> value) =>
            element.SetValue(ItemsContextMenuProperty, value);

        /// <summary>
        /// 右クリックメニュー取得
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static List<MenuItem> GetItemsContextMenu(DependencyObject element) =>
            (List<MenuItem>)element.GetValue(ItemsContextMenuProperty);

        /// <summary>
        /// プロパティ変更時のコールバック
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // 右クリック イベントのバインド
            if (!(d is ListBox listview)) return;

            // 古いイベントハンドラをクリア
            listview.PreviewMouseRightButtonDown -= ListBox_PreviewMouseRightButtonDown;

            // 値が設定されている場合のみ登録
            if (e.NewValue != null)
            {
                // 右クリックイベントを登録
                listview.PreviewMouseRightButtonDown += ListBox_PreviewMouseRightButtonDown;
            }
        }

        /// <summary>
        /// マウスの右クリック時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void ListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            var listBox = (ListBox)sender;
            // The item is searched upward from the element under the cursor; a right click on
            // empty space returns here with the event unhandled, so normal processing continues.
            var item = GuiUtils.FindParent<ListBoxItem>((DependencyObject)args.OriginalSource);
            if (item == null) return;

            // 既存メニューがあれば閉じる
            if (_activeMenus.TryGetValue(listBox, out var existingContextMenu))
            {
                // An earlier menu for the same ListBox is closed and emptied before the new one is
                // built, so each list shows only its latest menu.
                existingContextMenu.IsOpen = false;
                CleanupMenu(existingContextMenu);
                _activeMenus.Remove(listBox);
            }

            // Selection moves to the clicked item alone, and this happens even when no menu items
            // are configured below.
            listBox.UnselectAll();
            item.IsSelected = true;

            var items = GetItemsContextMenu(listBox);
            // A null or empty template list opens no menu and leaves the event unhandled.
            if (items == null || !items.Any()) return;

            // メニュー生成とイベント登録
            var contextMenu = new ContextMenu
            {
                ItemsSource = items.Select(x => CloneMenuItem(x, item.DataContext)).ToList(),
                PlacementTarget = item
            };

            // Whenever the menu closes, its references are dropped and its map entry removed, so
            // the static map stops holding this ListBox and menu.
            contextMenu.Closed += (s, _) =>
            {
                CleanupMenu((ContextMenu)s);
                _activeMenus.Remove(listBox);
            };

            // The menu is registered before it opens, so the next right click on this list can
            // find and close it.
            _activeMenus[listBox] = contextMenu;
            contextMenu.IsOpen = true;
            // Marking the event handled stops later handlers of this right-button press, except
            // those registered to receive handled events.
            args.Handled = true;
        }

        /// <summary>
        /// メニュークローン
        /// </summary>
        /// <param name="original"></param>
        /// <param name="dataContext"></param>
        /// <returns></returns>
        private static MenuItem CloneMenuItem(MenuItem original, object dataContext)
        {
            // A fresh item is made for each opening, so the shared template list never receives a
            // row-specific CommandParameter; Header, Command and Icon are taken over from the
            // template as they are.
            var clone = new MenuItem
            {
                Header = original.Header,
                Command = original.Command,
                CommandParameter = dataContext,
                Icon = original.Icon
            };
            return clone;
        }

        /// <summary>
        /// メニュークリア
        /// </summary>
        /// <param name="menu"></param>
        private static void CleanupMenu(ContextMenu menu)
        {
            if (menu == null) return;

            // Clearing PlacementTarget and ItemsSource drops the menu's references to the list
            // item and the cloned items.
            menu.PlacementTarget = null;
            menu.ItemsSource = null;

            if (menu.Items != null)
            {
                foreach (var item in menu.Items.OfType<MenuItem>())
                {
                    // Command and parameter are cleared on any remaining items, so they stop
                    // referring to the command and the row data.
                    item.Command = null;
                    item.CommandParameter = null;
                }
            }
        }
    }
}
