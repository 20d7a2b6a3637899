/*
 * Extends ListView so mouse gestures on items run bindable commands, context menus can be
 * suppressed, dragging near an edge scrolls, header clicks sort the items and the first three
 * GridView columns track the control's width. Left-button selection is split across press and
 * release: pressing an item that is already selected in Extended mode is swallowed, and the
 * release then narrows the selection to that item, which keeps a multi-selection intact until the
 * button comes up. Header sorting keeps the last clicked header and direction between clicks so
 * that repeat clicks toggle. PropertiesListItem is a separate immutable name, value and optional
 * category record.
 */
using NeatView.Misc;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace NeatView.Controls
{
    /// <summary>
    /// Immutable record set once in the constructor; Category is the only member that may be null.
    /// </summary>
    public class PropertiesListItem
    {
        public PropertiesListItem(string name, string value, string? category)
        {
            Name = name;
            Value = value;
            Category = category;
        }

        public string Name { get; }
        public string Value { get; }
        public string? Category { get; }
    }

    public class EnhancedListView : ListView
    {
        /// <summary>
        /// All of these default to null commands or false flags, so an unconfigured list behaves
        /// like a plain ListView apart from sorting and column sizing.
        /// </summary>
        public static readonly DependencyProperty SelectionChangedCommandProperty =
            DependencyProperty.Register("SelectionChangedCommand", typeof(ICommand), typeof(EnhancedListView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ItemDoubleClickCommandProperty =
            DependencyProperty.Register("ItemDoubleClickCommand", typeof(ICommand), typeof(EnhancedListView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ItemWheelClickCommandProperty =
            DependencyProperty.Register("ItemWheelClickCommand", typeof(ICommand), typeof(EnhancedListView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty PreventItemContextMenuProperty =
            DependencyProperty.Register("PreventItemContextMenu", typeof(bool), typeof(EnhancedListView),
                new PropertyMetadata(false));

        public static readonly DependencyProperty PreventContextMenuProperty =
            DependencyProperty.Register("PreventContextMenu", typeof(bool), typeof(EnhancedListView),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ClearSelectionOnClickProperty =
            DependencyProperty.Register("ClearSelectionOnClick", typeof(bool), typeof(EnhancedListView),
                new PropertyMetadata(false));

        /// <summary>
        /// Compared by reference with the next clicked header to decide between toggling and
        /// restarting at ascending, and cleared of its arrow template when another header takes
        /// over.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        /// <summary>
        /// Re-entrancy guard, because setting column widths can cause further layout and size
        /// callbacks.
        /// </summary>
        private bool _updatingColumnWidths;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        public EnhancedListView()
        {
            // Column headers are buttons, so their bubbling Click events reach this handler;
            // clicks from any other button inside the list arrive too and are discarded by the
            // type check.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
            SizeChanged += OnSizeChanged;
            ContextMenuOpening += OnContextMenuOpening;
        }

        public bool PreventItemContextMenu
        {
            get => (bool) GetValue(PreventItemContextMenuProperty);
            set => SetValue(PreventItemContextMenuProperty, value);
        }

        public bool PreventContextMenu
        {
            get => (bool) GetValue(PreventContextMenuProperty);
            set => SetValue(PreventContextMenuProperty, value);
        }

        public ICommand SelectionChangedCommand
        {
            get => (ICommand) GetValue(SelectionChangedCommandProperty);
            set => SetValue(SelectionChangedCommandProperty, value);
        }

        public ICommand ItemDoubleClickCommand
        {
            get => (ICommand) GetValue(ItemDoubleClickCommandProperty);
            set => SetValue(ItemDoubleClickCommandProperty, value);
        }

        public ICommand ItemWheelClickCommand
        {
            get => (ICommand) GetValue(ItemWheelClickCommandProperty);
            set => SetValue(ItemWheelClickCommandProperty, value);
        }

        public bool ClearSelectionOnClick
        {
            get => (bool) GetValue(ClearSelectionOnClickProperty);
            set => SetValue(ClearSelectionOnClickProperty, value);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // The ScrollViewer is looked up on every DragOver event; if none is found, nothing
            // scrolls.
            var scrollViewer = GuiUtils.FindVisualChild<ScrollViewer>(this);
            if (scrollViewer == null)
                return;
            // A 60-unit band at the top and at the bottom scrolls by 20 offset units per DragOver
            // event; with ActualHeight 400, a pointer at Y 350 is past 340 and scrolls down.
            var edge = 60.0;
            var mousePos = e.GetPosition(this);
            var delta = 20.0;
            if (mousePos.Y < edge)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - delta);
            else if (mousePos.Y > ActualHeight - edge)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + delta);
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Double clicks with other buttons return before base handling runs.
            if (e.ChangedButton != MouseButton.Left)
                return;
            // Walks up from the clicked element to its item container, so double clicks on empty
            // space or headers find nothing and run no command; the command parameter is the
            // item's data object.
            var listViewItem = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource);
            if (listViewItem != null)
            {
                ItemDoubleClickCommand?.Execute(listViewItem.DataContext);
            }

            base.OnPreviewMouseDoubleClick(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Fires on the release of the middle button rather than the press; base handling
            // always runs.
            if (e.ChangedButton == MouseButton.Middle)
            {
                var listViewItem = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource);
                if (listViewItem != null)
                {
                    ItemWheelClickCommand?.Execute(listViewItem.DataContext);
                }
            }

            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // With Ctrl or Shift held, the standard item handling is left to do toggle and range
            // selection.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ||
                Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                return;
            }

            var listViewItem = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource);
            // Marking the tunnelling event handled stops the item from collapsing the selection to
            // itself on press, so a group of selected items can still be dragged; the collapse
            // happens on release.
            if (listViewItem != null && listViewItem.IsSelected && SelectionMode == SelectionMode.Extended)
            {
                e.Handled = true;
            }
            else if (listViewItem == null && ClearSelectionOnClick)
            {
                // A click on empty space clears every selected item in multi-select modes and the
                // single item otherwise.
                if (SelectionMode is SelectionMode.Multiple or SelectionMode.Extended)
                    SelectedItems?.Clear();
                else
                    SelectedItem = null;
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            var listViewItem = GuiUtils.FindParent<ListViewItem>(element);
            // Over an item, the menu is suppressed when the item has no menu of its own or when
            // item menus are turned off; in every other case PreventContextMenu suppresses it,
            // including over items that have their own menu.
            if (listViewItem != null && (listViewItem.ContextMenu == null || PreventItemContextMenu))
            {
                e.Handled = true;
            }
            else if (PreventContextMenu)
            {
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            var listViewItem = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource);
            // Only relevant while several items are selected, which the press handler above may
            // have preserved.
            if (listViewItem != null && SelectedItems.Count > 1)
            {
                // Captured before the clear below, since clearing deselects the item.
                var wasSelected = listViewItem.IsSelected;
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
                    !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Without modifiers the whole selection is dropped; for example, with A, B and
                    // C selected, a plain click on B ends with only B selected.
                    SelectedIndex = -1;
                }

                if (wasSelected)
                {
                    listViewItem.IsSelected = true;
                }
            }

            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Waits until the generator has produced containers and then returns the container for the
        /// data object, or null when it has none; the task stays pending until the status reaches
        /// ContainersGenerated.
        /// </summary>
        public async Task<ListViewItem> GetItemContainer(object dataContext)
        {
            if (ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                var tcs = new TaskCompletionSource<object>();
                // Declared before assignment so the lambda can unsubscribe itself after its first
                // successful status check.
                EventHandler handler = null;
                handler = (sender, e) =>
                {
                    if (ItemContainerGenerator.Status ==
                        System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        ItemContainerGenerator.StatusChanged -= handler;
                        tcs.SetResult(null);
                    }
                };
                ItemContainerGenerator.StatusChanged += handler;
                await tcs.Task;
            }

            return (ListViewItem) ItemContainerGenerator.ContainerFromItem(dataContext);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ViewProperty && View is GridView)
            {
                // A width of zero means no layout has happened yet, and the first SizeChanged will
                // size the columns; otherwise a GridView swapped in later gets its widths applied
                // now, since no size change will follow.
                if (ActualWidth != 0d)
                {
                    OnSizeChanged(this, null);
                }
            }

            base.OnPropertyChanged(e);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The command receives the event args themselves and runs before the base class raises
            // SelectionChanged.
            SelectionChangedCommand?.Execute(e);
            base.OnSelectionChanged(e);
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                // The padding header is the filler past the last column and must not sort.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // A different header always starts ascending, and the same header alternates.
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // Only CustomGridViewColumn columns with a SortMember sort; other headers
                    // return here without touching the arrow or the stored header and direction.
                    var customGridViewColumn = headerClicked.Column as CustomGridViewColumn;
                    if (customGridViewColumn?.SortMember == null)
                        return;
                        
                    // Used as the property path for the sort; a SortMember that is not a string
                    // becomes null.
                    string header = customGridViewColumn.SortMember as string;
                    Sort(header, direction);
                    if (direction == ListSortDirection.Ascending)
                    {
                        // Arrow templates are taken from this control's own Resources; if a key is
                        // missing, the header gets no template.
                        headerClicked.Column.HeaderTemplate =
                            Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate =
                            Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        // Removes the arrow from the previous header so only one column shows a
                        // sort direction.
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            if (View is not GridView gridView) return;
            if (_updatingColumnWidths) return;

            // Below 500 the first column takes the full width and columns 2 and 3 are set to zero;
            // at 800 the widths are 500, 150 and 150. Columns beyond the third are never changed.
            double[] widths = ActualWidth < 500
                ? new[] { ActualWidth, 0.0, 0.0 }
                : new[] { ActualWidth - 300, 150.0, 150.0 };

            _updatingColumnWidths = true;
            try
            {
                for (int i = 0; i < widths.Length && i < gridView.Columns.Count; i++)
                {
                    var w = gridView.Columns[i].Width;
                    // NaN means the column is auto-sized, so it is always given a fixed width;
                    // differences of up to 0.5 are ignored so rounding does not trigger rewrites.
                    if (double.IsNaN(w) || Math.Abs(w - widths[i]) > 0.5)
                        gridView.Columns[i].Width = widths[i];
                }
            }
            finally
            {
                // Reset in finally so an exception while setting widths cannot leave later resizes
                // blocked.
                _updatingColumnWidths = false;
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // The default view is shared by all controls bound to the same ItemsSource, so they
            // all see this sort; a null view skips sorting.
            var dataView = CollectionViewSource.GetDefaultView(ItemsSource);
            if (dataView != null)
            {
                // Clearing first keeps a single sort key, so the newly clicked column replaces any
                // earlier one.
                dataView.SortDescriptions.Clear();
                var sortDescription = new SortDescription(sortBy, direction);
                dataView.SortDescriptions.Add(sortDescription);
                dataView.Refresh();
            }
        }
    }
}
