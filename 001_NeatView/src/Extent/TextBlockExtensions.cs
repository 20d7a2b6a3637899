/*
 * Shows a TextBlock's full text as its tooltip only when the text is wider than the block. Turning
 * AutoToolTip on hooks SizeChanged and Loaded and binds the private WatchedText property to the
 * block's own Text; each of these calls Update. Update measures the text on one line with the
 * block's font and DPI, then sets or clears the tooltip. Turning it off unhooks the handlers,
 * drops the binding and clears the tooltip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NeatView.Extent;

public static class TextBlockExtensions
{
    public static readonly DependencyProperty AutoToolTipProperty =
        DependencyProperty.RegisterAttached(
            "AutoToolTip",
            typeof(bool),
            typeof(TextBlockExtensions),
            new PropertyMetadata(false, OnAutoToolTipChanged));

    /// <summary>
    /// Bound to the TextBlock's own Text while AutoToolTip is on, so a new text updates the
    /// tooltip even when the size stays the same.
    /// </summary>
    private static readonly DependencyProperty WatchedTextProperty =
        DependencyProperty.RegisterAttached("WatchedText", typeof(string), typeof(TextBlockExtensions),
            new PropertyMetadata(null, (d, _) => Update((TextBlock)d)));

    public static void SetAutoToolTip(DependencyObject element, bool value)
    {
        element.SetValue(AutoToolTipProperty, value);
    }

    public static bool GetAutoToolTip(DependencyObject element)
    {
        return (bool)element.GetValue(AutoToolTipProperty);
    }

    private static void OnAutoToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock)
            return;

        // Handlers are removed first on both paths, so repeated toggling never leaves a second
        // subscription.
        textBlock.SizeChanged -= OnSizeChanged;
        textBlock.Loaded -= OnLoaded;

        if (!(bool)e.NewValue)
        {
            BindingOperations.ClearBinding(textBlock, WatchedTextProperty);
            ToolTipService.SetToolTip(textBlock, null);
        }
        else
        {
            textBlock.SizeChanged += OnSizeChanged;
            textBlock.Loaded += OnLoaded;
            BindingOperations.SetBinding(textBlock, WatchedTextProperty, new Binding(nameof(TextBlock.Text)) { RelativeSource = RelativeSource.Self });
            Update(textBlock);
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        Update((TextBlock)sender);
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        Update((TextBlock)sender);
    }

    private static void Update(TextBlock textBlock)
    {
        // Empty text or a block not yet laid out clears the tooltip instead of measuring.
        if (string.IsNullOrEmpty(textBlock.Text) || textBlock.ActualWidth <= 0)
        {
            ToolTipService.SetToolTip(textBlock, null);
            return;
        }

        // 使用当前控件的字体大小，适应动态缩放
        var formattedText = new FormattedText(
            textBlock.Text,
            System.Globalization.CultureInfo.CurrentUICulture,
            textBlock.FlowDirection,
            new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch),
            textBlock.FontSize,
            Brushes.Black,
            VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);

        // 允许稍微的误差，只有明显被截断才显示 ToolTip
        bool isTruncated = formattedText.Width > textBlock.ActualWidth + 0.5;

        // Measured width must exceed ActualWidth by more than half a unit. With ActualWidth 100, a
        // width of 100.4 shows no tooltip and 101 shows the text. Text is measured without a width
        // limit, so wrapped text compares its single-line width.
        ToolTipService.SetToolTip(textBlock, isTruncated ? textBlock.Text : null);
    }
}
