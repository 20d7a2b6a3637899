/*
 * Lets a ListView sort its rows when a GridView column header is clicked. Setting IsEnabled on a
 * ListView hooks the bubbling button click event, which column headers raise. The handler reads
 * the PropertyName attached to the clicked header's GridViewColumn and resets ColumnSorting to
 * None on every other header in the list. It then calls ApplySort, which replaces the view's last
 * sort description and writes the resulting direction into the clicked header's ColumnSorting.
 * Clicking the same property again flips the direction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using NeatView.Misc;

namespace NeatView.Extent
{
    public class GridViewSort
    {
        /// <summary>
        /// ソート有効化プロパティ
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(GridViewSort),
                new UIPropertyMetadata(false, (o, e) =>
                {
                    // Only a ListView gets the handler; on any other element the value is stored
                    // but has no effect.
                    if (o is ListView listView)
                    {
                        bool oldValue = (bool)e.OldValue;
                        bool newValue = (bool)e.NewValue;
                        // The handler is touched only on a real false-to-true or true-to-false
                        // change, so this property adds it at most once and removes it when
                        // switched off.
                        if (oldValue && !newValue)
                        {
                            listView.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                        }
                        if (!oldValue && newValue)
                        {
                            // ButtonBase.ClickEvent bubbles, so clicks from any button inside the
                            // list arrive here, not only header clicks; ColumnHeader_Click filters
                            // them by source.
                            listView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                        }
                    }
                })
            );

        /// <summary>
        /// ソート対象プロパティ名
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(GridViewSort),
                new UIPropertyMetadata(null)
            );

        /// <summary>
        /// カラムの並び順を表すプロパティ
        /// </summary>
        public static readonly DependencyProperty ColumnSortingProperty =
            DependencyProperty.RegisterAttached("ColumnSorting", typeof(Mode), typeof(GridViewSort),
                new PropertyMetadata(Mode.None)
            );

        /// <summary>
        /// 並び順の状態を表す列挙型
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// None is the default for every header, and it is the value other headers are reset to
            /// when a different column is clicked.
            /// </summary>
            None,
            Ascending,
            Descending
        }

        #region プロパティ取得・設定

        public static bool GetIsEnabled(DependencyObject obj) =>
            (bool)obj.GetValue(IsEnabledProperty);

        public static void SetIsEnabled(DependencyObject obj, bool value) =>
            obj.SetValue(IsEnabledProperty, value);

        public static string GetPropertyName(DependencyObject obj) =>
            (string)obj.GetValue(PropertyNameProperty);

        public static void SetPropertyName(DependencyObject obj, string value) =>
            obj.SetValue(PropertyNameProperty, value);

        public static void SetColumnSorting(DependencyObject element, Mode value)
        {
            element.SetValue(ColumnSortingProperty, value);
        }

        public static Mode GetColumnSorting(DependencyObject element)
        {
            return (Mode)element.GetValue(ColumnSortingProperty);
        }
        #endregion

        /// <summary>
        /// カラムヘッダクリック時の処理
        /// </summary>
        private static void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // The click must come from a header that has a column; clicks on other buttons, or on
            // a header whose Column is null, fall through untouched.
            if (e.OriginalSource is GridViewColumnHeader column && column.Column is GridViewColumn header)
            {
                // PropertyName is read from the GridViewColumn, not from the header element; a
                // column without it is not sortable, and clicks on it change nothing.
                string sortBy = GetPropertyName(column.Column);
                if (!string.IsNullOrEmpty(sortBy))
                {
                    var listView = GuiUtils.FindParent<ListView>(column);
                    // The headers are collected by a full visual-tree walk under the ListView and
                    // copied into a list before any of their state is changed.
                    var headerList = GetVisualChildren<GridViewColumnHeader>(listView).ToList();

                    foreach (var grid in headerList)
                    {
                        // The clicked header is skipped because ApplySort sets its state after
                        // sorting.
                        if (grid.Equals(column))
                        {
                            continue;
                        }
                        grid.SetValue(ColumnSortingProperty, Mode.None);
                    }

                    ApplySort(listView.Items, sortBy, column);
                }
            }
        }

        /// <summary>
        /// 指定した親要素内のすべてのGridViewColumnHeaderを再帰的に検索
        /// </summary>
        /// <typeparam name="T">検索する要素の型</typeparam>
        /// <param name="parent">検索対象の親要素</param>
        /// <returns>見つかった要素のコレクション</returns>
        public static IEnumerable<T> GetVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // The walk is depth-first, yielding a parent before its descendants, and lazy, so it
            // runs during enumeration; the children of a match are still searched, so nested
            // matches are returned too.
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T tChild)
                    yield return tChild;

                foreach (T descendant in GetVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// ソート名を適用
        /// </summary>
        /// <param name="view"></param>
        /// <param name="propertyName"></param>
        /// <param name="headerClicked"></param>
        public static void ApplySort(ICollectionView view, string propertyName, GridViewColumnHeader headerClicked)
        {
            // Ascending is used for a newly clicked property and for a view with no sort yet.
            ListSortDirection direction = ListSortDirection.Ascending;
            // Only the last sort description is examined. An empty collection gives
            // default(SortDescription), which skips the block. Example: with Name ascending last,
            // clicking Name gives Descending; clicking Size removes Name and adds Size ascending.
            SortDescription currentSort = view.SortDescriptions.LastOrDefault();

            if (currentSort != default(SortDescription))
            {
                if (currentSort.PropertyName == propertyName)
                {
                    direction = currentSort.Direction == ListSortDirection.Ascending
                        ? ListSortDirection.Descending
                        : ListSortDirection.Ascending;
                }
                // The old entry is removed whether or not its property matches, so a new column
                // replaces the last sort instead of adding a secondary key.
                view.SortDescriptions.Remove(currentSort);
            }

            // With an empty property name, the previous sort is still removed, nothing is added,
            // and the header state is left as it was.
            if (!string.IsNullOrEmpty(propertyName))
            {
                view.SortDescriptions.Add(new SortDescription(propertyName, direction));
                // The header's ColumnSorting mirrors the direction just added: Ascending or
                // Descending, never None.
                headerClicked.SetValue(ColumnSortingProperty, direction == ListSortDirection.Ascending ? Mode.Ascending : Mode.Descending);
            }
        }
    }
}
