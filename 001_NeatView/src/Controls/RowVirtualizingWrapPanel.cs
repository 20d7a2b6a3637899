/*
 * Lays out the items of an owning ItemsControl as a grid of fixed-size cells that fill each row
 * from left to right, and acts as the scroll information provider for a ScrollViewer. Containers
 * exist only for rows near the viewport. The constructor queues Initialize on the dispatcher,
 * which fetches the items owner and the recycling generator; MeasureOverride does no layout before
 * then. Each measure derives the column count from the width, picks the realized rows from the
 * vertical offset, recycles containers outside them, then generates, measures and records a
 * rectangle for each container inside them. ArrangeOverride places children from those rectangles,
 * and the offset setters clamp, notify the ScrollViewer and request a new measure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NeatView.Controls
{
    public class RowVirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Inclusive item-index range returned by GetVisibleItemsRange; with no items
        /// LastRealizedItemIndex is -1.
        /// </summary>
        public class ItemLayoutInfo
        {
            public int FirstRealizedItemIndex;
            public int LastRealizedItemIndex;
        }

        #region SCROLL_CONFIG
        /// <summary>
        /// Pixels moved per line step; a wheel step moves this times
        /// SystemParameters.WheelScrollLines, so 48 when that setting is 3.
        /// </summary>
        private const double ScrollLineAmount = 16.0;
        #endregion

        #region SCROLL_VIEWER
        /// <summary>
        /// Set at the end of each measure: the width is the available width, and the height is all
        /// rows times ItemHeight but never less than the viewport height.
        /// </summary>
        private Size _extentSize;

        /// <summary>
        /// True only while MeasureOverride runs; both offset setters return early while it is set,
        /// so measure can change _offset directly without invalidating itself again.
        /// </summary>
        private bool _isInMeasure;

        /// <summary>
        /// Both stay null until Initialize runs; MeasureOverride checks _itemsControl before it
        /// touches the generator.
        /// </summary>
        private ItemsControl _itemsControl;

        private IRecyclingItemContainerGenerator _itemsGenerator;

        /// <summary>
        /// Y is subtracted from each row's top in MeasureOverride; X is clamped by
        /// SetHorizontalOffset against an extent as wide as the viewport.
        /// </summary>
        private Point _offset;

        private Size _viewportSize;
        #endregion

        #region DEPENDENCY_PROPERTIES
        /// <summary>
        /// A change to either cell dimension goes through HandleItemDimensionChanged, which forces
        /// every realized child to be measured again.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(double), typeof(RowVirtualizingWrapPanel), new PropertyMetadata(1.0, HandleItemDimensionChanged));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(RowVirtualizingWrapPanel), new PropertyMetadata(1.0, HandleItemDimensionChanged));

        /// <summary>
        /// Attached to each container with the item index it currently shows; -1, which is also the
        /// default, marks a container that RecycleItems has released and that
        /// RemoveRedundantChildren then takes out of the panel.
        /// </summary>
        private static readonly DependencyProperty VirtualItemIndexProperty = DependencyProperty.RegisterAttached("VirtualItemIndex", typeof(int), typeof(RowVirtualizingWrapPanel), new PropertyMetadata(-1));
        #endregion

        #region MEASURE_INVALIDATION
        /// <summary>
        /// Column count from the previous measure; it starts at 0, which a computed count never
        /// equals, so the first measure and any reset to 0 measure every realized child.
        /// </summary>
        int _lastItemsPerRow;
        #endregion

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        /// <summary>
        /// Cell rectangles computed in MeasureOverride, keyed by container and applied by
        /// ArrangeOverride; entries for containers that have left the panel are pruned at the end
        /// of measure.
        /// </summary>
        private readonly Dictionary<UIElement, Rect> _childLayouts = new Dictionary<UIElement, Rect>();

        #region CONSTRUCTORS
        public RowVirtualizingWrapPanel()
        {
            // Initialize is queued on the dispatcher rather than run here, and not at all in
            // design mode; until it runs, MeasureOverride returns early.
            if (!DesignerProperties.GetIsInDesignMode(this))
                this.Dispatcher.BeginInvoke(new Action(Initialize));
        }
        #endregion

        #region IScrollInfo_IMPLEMENTATION
        public bool CanVerticallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public double ExtentWidth
        {
            get
            {
                return _extentSize.Width;
            }
        }

        public double ExtentHeight
        {
            get
            {
                return _extentSize.Height;
            }
        }

        public double ViewportWidth
        {
            get
            {
                return _viewportSize.Width;
            }
        }

        public double ViewportHeight
        {
            get
            {
                return _viewportSize.Height;
            }
        }

        public double HorizontalOffset
        {
            get
            {
                return _offset.X;
            }
        }

        public double VerticalOffset
        {
            get
            {
                return _offset.Y;
            }
        }

        public ScrollViewer ScrollOwner { get; set; }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - ScrollLineAmount);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + ScrollLineAmount);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ScrollLineAmount);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + ScrollLineAmount);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + ViewportHeight);
        }

        /// <summary>
        /// A horizontal page step moves one item width, not one viewport width.
        /// </summary>
        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ItemWidth);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + ItemWidth);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - ScrollLineAmount * SystemParameters.WheelScrollLines);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + ScrollLineAmount * SystemParameters.WheelScrollLines);
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ScrollLineAmount * SystemParameters.WheelScrollLines);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + ScrollLineAmount * SystemParameters.WheelScrollLines);
        }

        public void SetHorizontalOffset(double offset)
        {
            // Calls that arrive during measure are dropped, not deferred.
            if (_isInMeasure)
            {
                return;
            }

            // Measure sets the extent width to the viewport width, so for a finite width this
            // range is 0 to 0.
            offset = Clamp(offset, 0, System.Math.Max(0, ExtentWidth - ViewportWidth));

            _offset = new Point(offset, _offset.Y);
            InvalidateScrollInfo();
            // The ScrollViewer is told first so its bars track the new value; measure then
            // recomputes the realized rows from the new offset.
            InvalidateMeasure();
        }

        public void SetVerticalOffset(double offset)
        {
            if (_isInMeasure)
            {
                return;
            }

            // Example: 10 rows of 100 in a 300-high viewport give an extent of 1000, so offsets
            // clamp to 0 through 700.
            offset = Clamp(offset, 0, System.Math.Max(0, ExtentHeight - ViewportHeight));

            _offset = new Point(_offset.X, offset);
            InvalidateScrollInfo();
            InvalidateMeasure();
        }

        /// <summary>
        /// Scrolls as little as needed to bring a descendant's rectangle into view and returns the
        /// visible part of it in panel coordinates; an empty rectangle, a null visual, the panel
        /// itself or a non-descendant give Rect.Empty.
        /// </summary>
        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            if (rectangle.IsEmpty || visual == null || visual == this || !IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            rectangle = visual.TransformToAncestor(this).TransformBounds(rectangle);

            Rect viewRect = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);

            // Children are arranged already shifted by the offset, so panel coordinates are
            // viewport coordinates; adding the offset turns them into extent coordinates.
            rectangle.X += viewRect.X;
            rectangle.Y += viewRect.Y;

            // Each axis is solved on its own by CalculateNewScrollOffset.
            viewRect.X = CalculateNewScrollOffset(viewRect.Left, viewRect.Right, rectangle.Left, rectangle.Right);
            viewRect.Y = CalculateNewScrollOffset(viewRect.Top, viewRect.Bottom, rectangle.Top, rectangle.Bottom);

            // The setters clamp these values, but viewRect keeps the unclamped ones for the
            // intersection below.
            SetHorizontalOffset(viewRect.X);
            SetVerticalOffset(viewRect.Y);

            // Intersecting with the target view and shifting back by its origin gives
            // viewport-relative coordinates; if they do not overlap the result is empty.
            rectangle.Intersect(viewRect);
            rectangle.X -= viewRect.X;
            rectangle.Y -= viewRect.Y;

            return rectangle;
        }
        #endregion

        /// <summary>
        /// Only children with a recorded rectangle are arranged, and the panel always claims all of
        /// finalSize.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                if (_childLayouts.TryGetValue(child, out var layout))
                {
                    child.Arrange(layout);
                }
            }
            return finalSize;
        }
        

        protected override Size MeasureOverride(Size availableSize)
        {

            // Before Initialize has run there is no owner or generator, so no children are
            // realized.
            if (_itemsControl == null)
            {
                // A measure result may not be infinite, as at the end below.
                return new Size(
                    double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                    double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
            }

            _isInMeasure = true;

            // Example: a width of 450 with ItemWidth 100 gives 4 columns, and a width under one
            // item still gives 1.
            int itemsPerRow = System.Math.Max((int)System.Math.Floor(availableSize.Width / ItemWidth), 1);

            int itemCount = _itemsControl.Items.Count;
            // Example: 10 items at 4 per row give Ceiling(2.5) = 3 rows, and no items give 0 rows.
            int totalRows = (int)System.Math.Ceiling((double)itemCount / itemsPerRow);

            // Because the extent is at least as tall as the viewport, the largest offset is 0
            // whenever all rows fit.
            double currentItemExtentHeight = System.Math.Max(totalRows * ItemHeight, availableSize.Height);

            // The offset is clamped again because the item count or column count may have shrunk
            // the extent since it was set; it is written directly because the setters do nothing
            // during measure.
            _offset = new Point(_offset.X, Clamp(_offset.Y, 0, System.Math.Max(0, currentItemExtentHeight - availableSize.Height)));

            // All row calculations are in row-index space; item indices = row * itemsPerRow + col.
            int firstVisibleRow = (int)System.Math.Floor(VerticalOffset / ItemHeight);
            int firstRealizedRow = System.Math.Max(firstVisibleRow - 1, 0);

            // Ceiling covers a partly visible bottom row, and the extra 2 add a partial top row
            // and a row below. Example: offset 250, height 300 and ItemHeight 100 give first
            // visible row 2 and realized rows 1 to 6. With 4 columns that is items 4 to 27, cut to
            // itemCount - 1.
            // An unbounded height shows every row.
            int visibleRowCount = double.IsInfinity(availableSize.Height) ? totalRows : (int)System.Math.Ceiling(availableSize.Height / ItemHeight) + 2;
            // With no items, totalRows is 0, so this is -1 and so is lastRealizedIndex; the loop
            // below never runs and RecycleItems releases every child.
            int lastRealizedRow = System.Math.Min(firstRealizedRow + visibleRowCount, totalRows - 1);

            // Map row boundaries to item-index boundaries.
            int firstRealizedIndex = firstRealizedRow * itemsPerRow;
            int lastRealizedIndex = System.Math.Min((lastRealizedRow + 1) * itemsPerRow - 1, itemCount - 1);

            // A new column count moves every cell, so every realized child is measured again.
            bool isLayoutMeasureInvalidated = itemsPerRow != _lastItemsPerRow;
            _lastItemsPerRow = itemsPerRow;

            // Containers outside the new range are released before generation so the generator can
            // hand them out again for newly visible items; they stay in Children, marked -1, until
            // RemoveRedundantChildren.
            RecycleItems(firstRealizedIndex, lastRealizedIndex);

            Size layoutMeasureSize = new Size(ItemWidth, ItemHeight);

            // StartAt with allowStartAtRealizedItem true walks forward from the first realized
            // index and returns the existing container for any item that already has one.
            GeneratorPosition firstContainerPosition = _itemsGenerator.GeneratorPositionFromIndex(firstRealizedIndex);

            // Slot in Children where the current item's container belongs, so children end up in
            // item order from the first realized item onward.
            int currentPanelChildIndex = 0;
            using (_itemsGenerator.StartAt(firstContainerPosition, GeneratorDirection.Forward, true))
            {
                for (int itemIndex = firstRealizedIndex; itemIndex <= lastRealizedIndex; ++itemIndex, ++currentPanelChildIndex)
                {
                    bool newlyRealized;

                    UIElement child = (UIElement)_itemsGenerator.GenerateNext(out newlyRealized);
                    SetVirtualItemIndex(child, itemIndex);

                    // A child is measured when it is newly realized, when the column count
                    // changed, or when it is moved or appended below; otherwise its earlier
                    // measurement is kept.
                    bool isChildMeasureInvalidated = newlyRealized | isLayoutMeasureInvalidated;

                    if (newlyRealized)
                    {
                        InsertInternalChild(currentPanelChildIndex, child);
                        _itemsGenerator.PrepareItemContainer(child);
                    }
                    else
                    {
                        // An already realized container found at another panel index is moved to
                        // the expected slot and prepared again.
                        if (currentPanelChildIndex < this.Children.Count)
                        {
                            if (!ReferenceEquals(this.Children[currentPanelChildIndex], child))
                            {
                                int existingIndex = this.Children.IndexOf(child);
                                if (existingIndex >= 0)
                                    RemoveInternalChildRange(existingIndex, 1);

                                InsertInternalChild(currentPanelChildIndex, child);
                                _itemsGenerator.PrepareItemContainer(child);

                                isChildMeasureInvalidated = true;
                            }
                        }
                        else
                        {
                            // Past the end of Children, the container is appended instead.
                            AddInternalChild(child);
                            _itemsGenerator.PrepareItemContainer(child);

                            isChildMeasureInvalidated = true;
                        }
                    }

                    if (isChildMeasureInvalidated)
                    {
                        // Every cell is measured at exactly ItemWidth by ItemHeight, whatever size
                        // the child would like.
                        child.Measure(layoutMeasureSize);
                    }

                    // Example: item 9 with 4 columns is row 2, column 1, so x is 100 and y is 200
                    // minus the offset; at offset 250 the cell starts at -50, partly above the
                    // top.
                    int row = itemIndex / itemsPerRow;
                    int column = itemIndex % itemsPerRow;

                    double x = column * ItemWidth;
                    double y = row * ItemHeight - VerticalOffset;

                    _childLayouts[child] = new Rect(x, y, ItemWidth, ItemHeight);
                }
            }

            RemoveRedundantChildren();

            // Rectangles of containers that are no longer children are dropped so the dictionary
            // does not keep removed elements; the scan runs only when the dictionary holds more
            // entries than the panel has children.
            if (_childLayouts.Count > this.Children.Count)
            {
                var currentSet = new HashSet<UIElement>();
                foreach (UIElement child in this.Children)
                    currentSet.Add(child);

                var toRemove = new List<UIElement>();
                foreach (UIElement child in _childLayouts.Keys)
                {
                    if (!currentSet.Contains(child))
                        toRemove.Add(child);
                }

                foreach (UIElement child in toRemove)
                    _childLayouts.Remove(child);
            }

            // Viewport and extent come from this pass, and the ScrollViewer is notified to read
            // them again.
            _viewportSize = availableSize;
            _extentSize = new Size(availableSize.Width, currentItemExtentHeight);

            InvalidateScrollInfo();

            _isInMeasure = false;

            return new Size(
                double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        /// <summary>
        /// Any change to the items re-runs measure, which recomputes rows, the realized range and
        /// the extent. The containers of removed or replaced items leave the panel first.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            base.OnItemsChanged(sender, args);
            if ((args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace) && args.ItemUICount > 0)
                RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
            InvalidateMeasure();
        }

        /// <summary>
        /// Recomputes a range from the viewport and offset stored by the last measure, with its own
        /// margins. Example: offset 250, viewport height 300, ItemHeight 100 and 4 columns give
        /// first index 2 * 4 - 1 = 7 and last 7 + 4 * 4 + 2 = 25, not the items 4 to 27 that
        /// measure realizes.
        /// </summary>
        public ItemLayoutInfo GetVisibleItemsRange()
        {
            // Before the first measure the viewport width is 0, which gives 1 column.
            int itemsPerRow = System.Math.Max((int)System.Math.Floor(_viewportSize.Width / ItemWidth), 1);
            int itemCount = _itemsControl?.Items.Count ?? 0;

            int firstVisibleRow = (int)System.Math.Floor(VerticalOffset / ItemHeight);
            int firstRealizedIndex = System.Math.Max(firstVisibleRow * itemsPerRow - 1, 0);

            int visibleRows = (int)System.Math.Ceiling(_viewportSize.Height / ItemHeight) + 1;
            int lastRealizedIndex = System.Math.Min(firstRealizedIndex + visibleRows * itemsPerRow + 2, itemCount - 1);

            return new ItemLayoutInfo()
            {
                FirstRealizedItemIndex = firstRealizedIndex,
                LastRealizedItemIndex = lastRealizedIndex
            };
        }

        #region VIRTUALIZATION_HELPERS
        /// <summary>
        /// Children are only marked -1 here, not removed; Recycle is skipped when the generator
        /// position's index is negative.
        /// </summary>
        private void RecycleItems(int firstRealizedIndex, int lastRealizedIndex)
        {
            foreach (UIElement child in this.Children)
            {
                int itemIndex = GetVirtualItemIndex(child);
                if (itemIndex < firstRealizedIndex || itemIndex > lastRealizedIndex)
                {
                    GeneratorPosition generatorPosition = _itemsGenerator.GeneratorPositionFromIndex(itemIndex);
                    if (generatorPosition.Index >= 0)
                        _itemsGenerator.Recycle(generatorPosition, 1);

                    SetVirtualItemIndex(child, -1);
                }
            }
        }

        private void RemoveRedundantChildren()
        {
            // Walks backwards so that removing a child does not shift the indices still to be
            // visited.
            for (int i = this.Children.Count - 1; i >= 0; i--)
            {
                // SetVirtualItemIndex(child, -1); in RecycleItems() method, sets child's VirtualIndex to -1.
                if (GetVirtualItemIndex(this.Children[i]) == -1)
                    RemoveInternalChildRange(i, 1);
            }
        }

        // Triggered when panel is initialized.
        private void Initialize()
        {
            _itemsControl = ItemsControl.GetItemsOwner(this);
            // The cast throws if the panel's generator does not implement
            // IRecyclingItemContainerGenerator.
            _itemsGenerator = (IRecyclingItemContainerGenerator)ItemContainerGenerator;
            // Measure again now that the owner and generator are set.
            InvalidateMeasure();
        }

        private void InvalidateScrollInfo()
        {
            ScrollOwner?.InvalidateScrollInfo();
        }
        #endregion

        #region ATTACHED_PROPERTY_HELPERS
        private static int GetVirtualItemIndex(DependencyObject obj) => (int)obj.GetValue(VirtualItemIndexProperty);

        private static void SetVirtualItemIndex(DependencyObject obj, int value) => obj.SetValue(VirtualItemIndexProperty, value);
        #endregion

        #region DEPENDENCY_PROPERTIES_EVENTS
        private static void HandleItemDimensionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not RowVirtualizingWrapPanel panel) return;
            // A new cell size measures every realized child again, as a new column count does.
            panel._lastItemsPerRow = 0;
            panel.InvalidateMeasure();
        }
        #endregion

        #region UTILS
        /// <summary>
        /// Applies min before max, so callers here always pass a min of 0 and a max of at least 0.
        /// </summary>
        private static double Clamp(double value, double min, double max) => System.Math.Min(System.Math.Max(value, min), max);

        /// <summary>
        /// Returns a new start offset for one axis. The start stays unchanged when neither
        /// offBottom nor offTop holds. It moves to the child's start when offBottom holds and the
        /// child fits, or offTop holds and it is too large. Otherwise the child's end is aligned
        /// with the view's end. Example: a view from 0 to 300 and a child from 350 to 450 give 450
        /// - 300 = 150, and a child from -100 to -50 gives -100, which the setter clamps to 0.
        /// </summary>
        private static double CalculateNewScrollOffset(double topView, double bottomView, double topChild, double bottomChild)
        {
            bool offBottom = (topChild < topView) && (bottomChild < bottomView);
            bool offTop = (bottomChild > bottomView) && (topChild > topView);
            bool tooLarge = (bottomChild - topChild) > (bottomView - topView);

            if (!offBottom && !offTop)
                return topView;
            else if ((!offBottom && tooLarge) || (offBottom && !tooLarge))
                return topChild;
            else
                return bottomChild - (bottomView - topView);
        }
        #endregion
    }
}
