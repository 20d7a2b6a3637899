#nullable enable
// 📄 Controls/AmountSlider.xaml.cs
//
// This control presents a slider with an integer value and a label to show its value. Buttons can be added to the slider for setting certain values.
//
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
namespace NeatView.Controls
{
    /// <summary>
    /// Interaction logic for AmountSlider.xaml
    /// </summary>
    public partial class AmountSlider : UserControl
    {
        #region Fields/Properties

        // Property registrations
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(AmountSlider), new PropertyMetadata(0.0, OnValuePropertyChanged));

        // Public interface
        public decimal Value { get => (decimal)(double)GetValue(ValueProperty); set => SetValue(ValueProperty, (double)value); }

        // Private fields
        private readonly TextBlock _tooltipTextBlock;
        private readonly List<Button> _buttons;

        // Event handler for when the value of the slider changes
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Get access to control instance and new value
            var instance = d as AmountSlider;
            var newPropertyValue = (double)e.NewValue;

            // Internal slider must be set
            instance.Slider.Value = newPropertyValue;
        }

        #endregion

        #region Methods

        public AmountSlider()
        {
            InitializeComponent();
            // The template must be applied before the FindName calls below, or they find no
            // template parts yet.
            Slider.ApplyTemplate();
            _buttons = new List<Button>();
            // Refresh uses the tooltip and all five buttons without null checks, so the slider
            // template must define every one of these PART_ names.
            _tooltipTextBlock = Slider.Template.FindName("PART_Tooltip", Slider) as TextBlock;
            _buttons.Add(Slider.Template.FindName("PART_Button0", Slider) as Button);
            _buttons.Add(Slider.Template.FindName("PART_Button25", Slider) as Button);
            _buttons.Add(Slider.Template.FindName("PART_Button50", Slider) as Button);
            _buttons.Add(Slider.Template.FindName("PART_Button75", Slider) as Button);
            _buttons.Add(Slider.Template.FindName("PART_Button100", Slider) as Button);
            this.PreviewMouseDown += AmountSlider_PreviewMouseDown;
            // Refresh runs on resize as well as on value change, because the tooltip position
            // depends on the slider's width.
            Slider.SizeChanged += (_, __) => Refresh();
            Slider.ValueChanged += (_, __) => Refresh();
        }

        /// <summary>
        /// A preview handler sees the press on a quick-set button's border before the slider does.
        /// Each button's Tag must hold a number that double.Parse accepts.
        /// </summary>
        private void AmountSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Extract button border and button object
            if (e.OriginalSource is Border buttonBorder && buttonBorder.Name == "SliderButtonBorder")
            {
                var button = NeatView.Misc.GuiUtils.FindParent<Button>(buttonBorder);
                if
                (
                    button != null
                    &&
                    button.Name?.StartsWith("PART_Button") == true
                )
                {
                    // Perform action: Set button value
                    var value = double.Parse(button.Tag.ToString());
                    if (Slider.Value != value)
                    {
                        Slider.Value = value;
                        // The event is marked handled only when the value actually changes, so a
                        // press on the current value still reaches the slider.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Refresh assumes Minimum is 0. With width 200 and Maximum 100 that gives 2 px per
        /// percent. A value of 50 with a 30 px tooltip gives left = 100 - 15 = 85.
        /// </summary>
        private void Refresh()
        {
            // Determine amount (in pixels) per percent
            var pixelsPerPercent = Slider.ActualWidth / Slider.Maximum;

            // Move tooltip to corect location
            _tooltipTextBlock.Text = $"{(int)Slider.Value}%";
            var left = (Slider.Value * pixelsPerPercent) - (_tooltipTextBlock.ActualWidth / 2);
            var tooltipWidth = _tooltipTextBlock.ActualWidth;
            // This clamps the tooltip inside the slider. At value 100, 185 + 30 > 200, so left
            // becomes 170. The left clamp comes second, so a tooltip wider than the slider sits at
            // 0.
            left = left + tooltipWidth > Slider.ActualWidth ? Slider.ActualWidth - tooltipWidth : left;
            left = left < 0 ? 0 : left;
            _tooltipTextBlock.SetValue(Canvas.LeftProperty, left);

            // Update colors of buttons behind the slider
            foreach (var button in _buttons)
            {
                var buttonValue = double.Parse(button.Tag.ToString());
                if (buttonValue <= Slider.Value)
                {
                    button.SetResourceReference(BackgroundProperty, "SliderForegroundColor");
                    button.SetResourceReference(BorderBrushProperty, "SliderBackgroundColorBrush");
                }
                else
                {
                    // UnsetValue clears the local value, so the style's colours apply again.
                    button.SetValue(BackgroundProperty, DependencyProperty.UnsetValue);
                    button.SetValue(BorderBrushProperty, DependencyProperty.UnsetValue);
                }

                // Hide buttons if the are to close to the slider
                button.Visibility = Math.Abs(buttonValue - Slider.Value) < 3 ? Visibility.Hidden : Visibility.Visible;
            }

            // Update view model
            var bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
            // This writes the value to the view model by reflection, whatever the binding mode.
            // The property must accept a decimal. A dotted path finds no property, so nothing is
            // written.
            if (bindingExpression != null)
            {
                var propertyInfo = bindingExpression.DataItem.GetType().GetProperty(bindingExpression.ParentBinding.Path.Path);
                if (propertyInfo != null)
                    propertyInfo.SetValue(bindingExpression.DataItem, (decimal)Slider.Value, null);
            }
        }

        #endregion
    }
}
