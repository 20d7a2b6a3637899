using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls
{
    /// <summary>
    /// Panel that lays out bread crumb buttons and hides leading crumbs that don't fit
    /// </summary>
    public class BreadCrumbsPanel : Panel
    {
        #region Fields/Properties

        // Object properties
        private IEnumerable<Button> Crumbs
        {
            // The cast assumes every child is a Button, which holds while BuildPath is the only
            // code that adds children.
            get { return InternalChildren.Cast<Button>(); }
        }

        private IEnumerable<Button> VisibleCrumbs
        {
            // Hidden crumbs are skipped by both measure and arrange, so they take up no width.
            get { return InternalChildren.Cast<Button>().Where(c => c.Visibility == Visibility.Visible); }
        }

        public event Action<int> CrumbClicked;

        #endregion

        #region Methods

        /// <summary>
        /// For example, "/a//b/" gives the crumbs "a", "", "b" at indices 0–2. An empty path still
        /// gives one empty crumb.
        /// </summary>
        public void BuildPath(string path)
        {
            // Split path into crumbs
            path = path.TrimStart('/').TrimEnd('/');

            // Clear bread crumbs
            Children.Clear();

            // Slice path
            var crumbs = path.Split('/');
            // Each pass copies index into crumbIndex because the for variable is shared, so the
            // click handlers would otherwise all report the final value.
            for (var index = 0; index < crumbs.Length; ++index)
            {
                // Create a crumb button
                var crumbIndex = index;
                var crumb = crumbs[crumbIndex];
                var crumbButton =
                    new Button
                    {
                        Style = (Style)FindResource("BreadCrumbButton"),
                        Content = crumb
                    };

                // Apply hook for click handling
                crumbButton.Click += (object sender, RoutedEventArgs args) => { CrumbClicked?.Invoke(crumbIndex); };
                Children.Add(crumbButton);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Place each bread crumb
            Point nextCrumbPosition = new Point();
            foreach (var crumb in VisibleCrumbs)
            {
                // Each crumb is centred vertically, and X advances by each visible crumb's width.
                nextCrumbPosition.Y = (finalSize.Height - crumb.DesiredSize.Height) / 2;
                crumb.Arrange(new Rect(nextCrumbPosition, crumb.DesiredSize));
                nextCrumbPosition.X += crumb.DesiredSize.Width;
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// All crumbs are made visible again first, then hidden one at a time from the front until
        /// the rest fit. The loop always ends, at the latest when every crumb is hidden and the
        /// width is 0.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var desiredSize = new Size();

            // Reset all crumbs back to visible
            foreach (var crumb in Crumbs)
                crumb.Visibility = Visibility.Visible;

            // Make the first crumb collapsed until the rest will fit
            desiredSize = MeasureChildrens(availableSize);
            while (availableSize.Width < desiredSize.Width)
            {
                // Collapse the first crumb
                var crumb = VisibleCrumbs.FirstOrDefault();
                if (crumb != null)
                {
                    crumb.Visibility = Visibility.Hidden;
                }

                // Remeasure remaining childrens
                desiredSize = MeasureChildrens(availableSize);
            }

            // Return desired size
            return desiredSize;
        }

        private Size MeasureChildrens(Size availableSize)
        {
            var desiredSize = new Size();

            // Iterate each bread crumb and measure it
            foreach (var crumb in VisibleCrumbs)
            {
                // Measure childen
                crumb.Measure(availableSize);

                // Update desired size and helper variables
                desiredSize.Width += crumb.DesiredSize.Width;
                // The reported height is the full available height, not the crumb height. It stays
                // 0 when no crumb is visible.
                desiredSize.Height = availableSize.Height;
            }
            return desiredSize;
        }
        #endregion
    }
}
