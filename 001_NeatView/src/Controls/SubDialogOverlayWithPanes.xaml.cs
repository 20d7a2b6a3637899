/*
 * Shows a dialog view model in a left or right overlay pane whose grid column becomes resizable
 * with a splitter while the dialog runs, then resets the column once the dialog task finishes.
 */
using System.Windows;
using System.Windows.Controls;

using NeatView.ViewModels;

namespace NeatView.Controls
{
    public partial class SubDialogOverlayWithPanes : UserControl
    {
        public SubDialogOverlayWithPanes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Async void, so callers cannot await it; the width limits and splitter only apply while
        /// the awaited ShowDialog call is pending.
        /// </summary>
        public async void ShowOnRightPane(DialogViewModel information, double? minWidth = null, double? maxWidth = null, double? initialWidth = null)
        {
            if (minWidth.HasValue) RightOverlayColumn.MinWidth = minWidth.Value;
            if (maxWidth.HasValue) RightOverlayColumn.MaxWidth = maxWidth.Value;

            RightSplitter.Visibility = Visibility.Visible;
            if (initialWidth.HasValue) RightOverlayColumn.Width = new GridLength(initialWidth.Value, GridUnitType.Pixel);

            await RightOverlay.ShowDialog(information, true);

            RightSplitter.Visibility = Visibility.Collapsed;

            // Auto sizing with MinWidth 0 and an unlimited MaxWidth resets the column, so limits
            // from one call do not carry over to the next dialog in this pane.
            RightOverlayColumn.Width = new GridLength(0, GridUnitType.Auto);
            RightOverlayColumn.MinWidth = 0;
            RightOverlayColumn.MaxWidth = double.PositiveInfinity;
        }

        public async void ShowOnLeftPane(DialogViewModel information, double? minWidth = null, double? maxWidth = null, double? initialWidth = null)
        {
            // Same sequence as ShowOnRightPane, mirrored onto the left column and splitter.
            LeftSplitter.Visibility = Visibility.Visible;

            if (minWidth.HasValue) LeftOverlayColumn.MinWidth = minWidth.Value;
            if (maxWidth.HasValue) LeftOverlayColumn.MaxWidth = maxWidth.Value;
            if (initialWidth.HasValue) LeftOverlayColumn.Width = new GridLength(initialWidth.Value, GridUnitType.Pixel);
            
            await LeftOverlay.ShowDialog(information, true);

            LeftSplitter.Visibility = Visibility.Collapsed;

            LeftOverlayColumn.Width = new GridLength(0, GridUnitType.Auto);
            LeftOverlayColumn.MinWidth = 0;
            LeftOverlayColumn.MaxWidth = double.PositiveInfinity;
        }
    }
}
