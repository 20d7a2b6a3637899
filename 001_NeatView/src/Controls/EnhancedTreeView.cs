/*
 * A WPF TreeView that turns mouse input on its items into commands and context menus. A
 * left-button release runs ItemClickCommand and a middle-button press runs ItemWheelClickCommand,
 * each with the DataContext of the TreeViewItem found by walking up from the clicked element.
 * Clicks on the expander toggle, or inside a button or menu item, are ignored. A right-button
 * press asks ItemContextMenuCallback for menu entries and attaches a freshly built ContextMenu to
 * the item's "Container" grid. During a drag, the pointer near the top or bottom edge scrolls the
 * inner ScrollViewer, and GetCurrentItems collects every TreeViewItem present in the visual tree.
 */
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WsMenuItem = System.Windows.Controls.MenuItem;

namespace NeatView.Controls
{
    public class EnhancedTreeView : TreeView
    {

        public static readonly DependencyProperty ItemClickCommandProperty =
            DependencyProperty.Register("ItemClickCommand", typeof(ICommand),
            typeof(EnhancedTreeView), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemWheelClickCommandProperty =
            DependencyProperty.Register("ItemWheelClickCommand", typeof(ICommand),
            typeof(EnhancedTreeView), new PropertyMetadata(null));

        /// <summary>
        /// Attached flag that defaults to false; it is set to true on a TreeViewItem only while
        /// that item's context menu is open, and cleared again when the menu closes.
        /// </summary>
        public static readonly DependencyProperty HighlightTreeItemProperty =
            DependencyProperty.RegisterAttached("HighlightTreeItem", typeof(bool),
            typeof(EnhancedTreeView), new PropertyMetadata(false));

        public static void SetHighlightTreeItem(DependencyObject element, bool value)
        {
            element.SetValue(HighlightTreeItemProperty, value);
        }

        public static bool GetHighlightTreeItem(DependencyObject element)
        {
            return (bool)element.GetValue(HighlightTreeItemProperty);
        }

        public ICommand ItemClickCommand
        {
            get { return (ICommand)GetValue(ItemClickCommandProperty); }
            set { SetValue(ItemClickCommandProperty, value); }
        }
        public ICommand ItemWheelClickCommand
        {
            get { return (ICommand)GetValue(ItemWheelClickCommandProperty); }
            set { SetValue(ItemWheelClickCommandProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a dependency property, so it cannot be bound from XAML; while
        /// it is null, right clicks attach no menu from this control.
        /// </summary>
        public Func<TreeViewItem, List<NeatView.Misc.MenuItem>> ItemContextMenuCallback = null;

        /// <summary>
        /// Callers must handle null, which comes back when the visual-tree walk throws instead of
        /// an empty list.
        /// </summary>
        public List<TreeViewItem> GetCurrentItems()
        {
            try
            {
                return FindTreeViewItems(this);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each DragOver event moves the view by at most one step, so hovering near an edge keeps
        /// scrolling as events keep arriving.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            var scrollViewer = GuiUtils.FindVisualChild<ScrollViewer>(this);
            if (scrollViewer == null)
            {
                return;
            }
            double threshold = 60.0;
            Point p = e.GetPosition(this);
            double speed = 20.0;
            // With ActualHeight 400, Y = 30 scrolls up by 20, Y = 350 (past 340) scrolls down by
            // 20, and any Y from 60 to 340 leaves the offset unchanged.
            if (p.Y < threshold)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - speed);
            }
            else if (p.Y > (this.ActualHeight - threshold))
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + speed);
            }
        }

        //NOTE: riprendo qui da https://stackoverflow.com/questions/12508852/multiple-selection-treeview-in-wpf
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                if (e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton)
                {
                    //Serve ad impedire di usare la rotella sul pulsante "expand".
                    return;
                }
                // Skips presses that land on buttons or menu items placed inside an item's
                // template, so those controls keep their own behaviour.
                if (OriginatesFromInlineActionWidget(e)) return;
                var tvi = GuiUtils.FindParent<TreeViewItem>((DependencyObject)e.OriginalSource);
                if (tvi != null)
                {
                    if (this.ItemWheelClickCommand != null)  this.ItemWheelClickCommand.Execute(tvi.DataContext);
                    // The middle press is marked handled whenever an item was hit, even when no
                    // command is set.
                    e.Handled = true;
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                if (e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton)
                {
                    //Serve ad impedire di usare il tasto destro sul pulsante "expand".
                    return;
                }
                if (this.ItemContextMenuCallback == null) return;
                var tvi = GuiUtils.FindParent<TreeViewItem>((DependencyObject)e.OriginalSource);
                if (tvi != null)
                {
                    // The callback runs on every right press, so the menu is rebuilt each time and
                    // replaces whatever an earlier press attached.
                    List<NeatView.Misc.MenuItem> items = this.ItemContextMenuCallback(tvi);
                    // With no items the menu attached on an earlier click is dropped, so it no longer opens.
                    if (items == null || !items.Any())
                    {
                        if (tvi.Template.FindName("Container", tvi) is System.Windows.Controls.Grid container) container.ContextMenu = null;
                        return;
                    }
                    ContextMenu ctxMenu = new ContextMenu();
                    // Both handlers capture this particular item, so the highlight flag follows
                    // the menu of the item that was right-clicked.
                    ctxMenu.Opened += (_, __) => { tvi.SetValue(HighlightTreeItemProperty, true); };
                    ctxMenu.Closed += (_, __) => { tvi.SetValue(HighlightTreeItemProperty, false); };
                    foreach (var _item in items) ctxMenu.Items.Add(_item);
                    var ctnr = tvi.Template.FindName("Container", tvi) as System.Windows.Controls.Grid;
                    // Nothing is attached when the item template has no Grid named "Container", so
                    // no menu opens from this control in that case.
                    if (ctnr != null) ctnr.ContextMenu = ctxMenu;
                }
                base.OnPreviewMouseDown(e);
            }


        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Item clicks fire on the release, not the press, and only for the left button.
            if (e.ChangedButton != MouseButton.Left) return;
            if (e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton)
            {
                return;
            }
            if (OriginatesFromInlineActionWidget(e))
            {
                return;
            }
            var tvi = GuiUtils.FindParent<TreeViewItem>((DependencyObject)e.OriginalSource);
            if (tvi != null)
            {
                // The command's CanExecute is not consulted before Execute is called.
                this.ItemClickCommand?.Execute(tvi.DataContext);
            }
            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Returns true when any ancestor of the event source is a ButtonBase, which includes
        /// toggle buttons and check boxes, or a WPF MenuItem; a source that is not a
        /// DependencyObject gives false.
        /// </summary>
        private static bool OriginatesFromInlineActionWidget(RoutedEventArgs e)
        {
            var dependencyObject = e.OriginalSource as DependencyObject;
            if (dependencyObject == null) return false;
            return GuiUtils.FindParent<System.Windows.Controls.Primitives.ButtonBase>(dependencyObject) != null
                || GuiUtils.FindParent<WsMenuItem>(dependencyObject) != null;
        }

        // Search for an element of a certain type in the visual tree.
        // https://stackoverflow.com/questions/974598/find-all-controls-in-wpf-window-by-type
        /// <summary>
        /// Trova tutti i TreeViewItem scorrendo ricorsivamente tutto albero della GUI di questo TreeView
        /// </summary>
        /// <param name="this">Il TreeView di partenza da cui recuperare tutti i TreeViewItem discendenti</param>
        /// <returns></returns>
        private static List<TreeViewItem> FindTreeViewItems(System.Windows.Media.Visual @this)
        {
            if (@this == null) { return null; }
            List<TreeViewItem> list = new List<TreeViewItem>();
            Visual visualChild = null;
            {
                // Depth-first walk: each TreeViewItem is added before its own descendants, so the
                // result lists parents ahead of their nested items. Only item containers that
                // currently exist in the visual tree are found.
                for (int i = 0, childCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(@this); i < childCount; ++i)
                {
                    visualChild = System.Windows.Media.VisualTreeHelper.GetChild(@this, i) as Visual;
                    TreeViewItem tvi = visualChild as TreeViewItem;
                    if (tvi != null)
                    {
                        list.Add(tvi);
                    }
                    foreach (var _tvi in FindTreeViewItems(visualChild))
                    {
                        list.Add(_tvi);
                    }
                }
                return list;
            }
        }
    }
}
