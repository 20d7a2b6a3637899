/*
 * Lets a Slider jump to the pointer when its track is pressed and then follow the drag. Enabling
 * EnableDragMove subscribes preview mouse handlers. A press off the Thumb sets the value from the
 * pointer position and captures the mouse, and each move while captured with the left button down
 * sets it again. Button-up releases the capture. Presses on the Thumb are left to the Slider's own
 * drag handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NeatView.Extent;

public static class SliderDragBehavior
{
    public static readonly DependencyProperty EnableDragMoveProperty =
        DependencyProperty.RegisterAttached(
            "EnableDragMove",
            typeof(bool),
            typeof(SliderDragBehavior),
            new PropertyMetadata(false, OnEnableDragMoveChanged));

    public static bool GetEnableDragMove(Slider slider) =>
        (bool)slider.GetValue(EnableDragMoveProperty);

    public static void SetEnableDragMove(Slider slider, bool value) =>
        slider.SetValue(EnableDragMoveProperty, value);

    private static void OnEnableDragMoveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Slider slider)
            return;

        if ((bool)e.NewValue)
        {
            slider.PreviewMouseLeftButtonDown += OnSliderMouseDown;
            slider.PreviewMouseMove += OnSliderMouseMove;
            slider.PreviewMouseLeftButtonUp += OnSliderMouseUp;
            slider.LostMouseCapture += OnLostMouseCapture;
        }
        else
        {
            slider.PreviewMouseLeftButtonDown -= OnSliderMouseDown;
            slider.PreviewMouseMove -= OnSliderMouseMove;
            slider.PreviewMouseLeftButtonUp -= OnSliderMouseUp;
            slider.LostMouseCapture -= OnLostMouseCapture;
        }
    }

    private static void OnSliderMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Slider slider)
            return;

        // 如果点在 Thumb 上，交给原生拖拽逻辑
        if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb)
            return;

        // 点在轨道上时：直接定位到鼠标位置
        MoveThumbToMousePosition(slider, e.GetPosition(slider));
        // Capture keeps move and up events coming while the pointer is outside the slider. The
        // move and up handlers test IsMouseCaptured to tell this drag from a Thumb drag, which
        // holds its own capture.
        slider.CaptureMouse();
        // Handling the preview press stops the Slider's own handling of the same press.
        e.Handled = true;
    }

    private static void OnSliderMouseMove(object sender, MouseEventArgs e)
    {
        if (sender is not Slider slider)
            return;

        if (!slider.IsMouseCaptured)
            return;

        if (e.LeftButton != MouseButtonState.Pressed)
            return;

        MoveThumbToMousePosition(slider, e.GetPosition(slider));
        e.Handled = true;
    }

    private static void OnSliderMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Slider slider)
            return;

        // A drag on the Thumb holds its own capture and needs the button-up itself.
        if (!slider.IsMouseCaptured)
            return;

        slider.ReleaseMouseCapture();
        e.Handled = true;
    }

    private static void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        if (sender is Slider slider)
        {
            slider.ReleaseMouseCapture();
        }
    }

    private static void MoveThumbToMousePosition(Slider slider, Point position)
    {
        bool isVertical = slider.Orientation == Orientation.Vertical;

        double length = isVertical ? slider.ActualHeight : slider.ActualWidth;
        // ActualWidth or ActualHeight is 0 before layout; returning early avoids dividing by zero.
        if (length <= 0)
            return;

        // Y grows downward, so vertical ratios are flipped. Example, horizontal: width 200, X 50,
        // range 0 to 10 gives ratio 0.25 and Value 2.5. Vertical: height 100, Y 20 gives 1 − 0.2 =
        // 0.8, so Value 8.
        double ratio = isVertical
            ? 1.0 - (position.Y / length)
            : position.X / length;

        // A reversed slider has Minimum at the other end.
        if (slider.IsDirectionReversed)
            ratio = 1.0 - ratio;

        // While captured, the pointer can be outside the control, giving ratios below 0 or above
        // 1.
        ratio = Clamp(ratio, 0.0, 1.0);

        double range = slider.Maximum - slider.Minimum;
        // When Maximum equals Minimum, range is 0 and the value is always Minimum.
        slider.Value = slider.Minimum + range * ratio;
    }

    public static double Clamp(double value, double min, double max)
    {
        if (value < min) return min;
        if (value > max) return max;
        return value;
    }
}
