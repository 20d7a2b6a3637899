/*
 * Edits a TimeSpan as two text fields, hours and minutes, kept in step with the Value dependency
 * property, which binds two-way by default. A change to Value rewrites both texts, and a change to
 * either text is parsed back into a new Value. The preventUpdating flag is raised around each of
 * these writes so the two change callbacks do not bounce back and forth. Coercion refuses
 * out-of-range numbers as they are typed, losing focus pads the digits to two places, and a first
 * left click into a box selects its text.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.Controls {
    /// <summary>
    /// Interaction logic for HoursMinutesPicker.xaml
    /// </summary>
    public partial class HoursMinutesPicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(TimeSpan), typeof(HoursMinutesPicker),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty HoursProperty =
            DependencyProperty.Register(nameof(Hours), typeof(string), typeof(HoursMinutesPicker),
                new PropertyMetadata("00", OnTimeComponentChanged,
                    CoerceHoursValue));

        public static readonly DependencyProperty MinutesProperty =
            DependencyProperty.Register(nameof(Minutes), typeof(string), typeof(HoursMinutesPicker),
                new PropertyMetadata("00", OnTimeComponentChanged,
                    CoerceMinutesValue));

        /// <summary>
        /// Set while the control writes one side of the Value/text pair itself, so the callback for
        /// the other side returns without recomputing.
        /// </summary>
        private bool preventUpdating = false;

        public HoursMinutesPicker()
        {
            InitializeComponent();
        }

        public TimeSpan Value
        {
            get => (TimeSpan)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Hours
        {
            get => (string)GetValue(HoursProperty);
            set => SetValue(HoursProperty, value);
        }

        public string Minutes
        {
            get => (string)GetValue(MinutesProperty);
            set => SetValue(MinutesProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (HoursMinutesPicker)d;
            if (!picker.preventUpdating) {
                picker.UpdateTimeComponents();
            }
        }

        private static void OnTimeComponentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (HoursMinutesPicker)d;
            if (!picker.preventUpdating) {
                picker.UpdateValue();
            }
        }

        /// <summary>
        /// Empty and non-numeric text pass through unchanged; only a number outside 0 to 99 is
        /// refused, by returning the current Hours, so that edit has no effect.
        /// </summary>
        private static object CoerceHoursValue(DependencyObject d, object value) {
            var text = value as string ?? "";
            if (string.IsNullOrEmpty(text)) return text;
            if (!Int32.TryParse(text, out var val)) return text;
            if (val < 0 || val > 99) {
                return ((HoursMinutesPicker)d).Hours;
            }
            return text;
        }

        /// <summary>
        /// Same rule as hours with the range 0 to 59, so typing "75" keeps the previous minutes.
        /// </summary>
        private static object CoerceMinutesValue(DependencyObject d, object value) {
            var text = value as string ?? "";
            if (string.IsNullOrEmpty(text)) {
                return text;
            }
            if (!Int32.TryParse(text, out var val)) {
                return text;
            }
            if (val < 0 || val >= 60) {
                return ((HoursMinutesPicker)d).Minutes;
            }
            return text;
        }

        /// <summary>
        /// Without the flag, setting Hours would run UpdateValue while Minutes still held the old
        /// text: going from 01:30 to 02:45 would briefly write 02:30 back into Value.
        /// </summary>
        private void UpdateTimeComponents()
        {
            preventUpdating = true;
            var timeSpan = Value;
            // TotalHours includes whole days, so 1.02:30 gives "26" rather than "02".
            Hours = ((int)timeSpan.TotalHours).ToString("00");
            Minutes = timeSpan.Minutes.ToString("00");
            preventUpdating = false;
        }

        private void UpdateValue()
        {
            preventUpdating = true;
            // A failed parse leaves 0, so empty or non-numeric text counts as zero hours or
            // minutes.
            int.TryParse(Hours, out var hours);
            int.TryParse(Minutes, out var minutes);

            var newValue = new TimeSpan(hours, minutes, 0);
            if (Value != newValue) {
                Value = newValue;
            }
            preventUpdating = false;
        }

        /// <summary>
        /// Marking the click handled stops it from placing the caret; after a short delay the whole
        /// text is selected, so a first click selects all and later clicks edit normally.
        /// </summary>
        private async void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton != MouseButton.Left) return;
            if(!(sender is TextBox tb)) return;
            if (!tb.IsFocused) {
                tb.Focus();
                e.Handled = true;
                await Task.Delay(50);
                GuiUtils.Invoke(() => {
                    tb?.SelectAll();
                }, true);
            }
        }

        /// <summary>
        /// Pads a parsed number such as "5" to "05"; text that does not parse is left as it is.
        /// </summary>
        private void HoursTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ensure the hours are valid when focus is lost
            if (int.TryParse(Hours, out var hours))
            {
                preventUpdating = true;
                Hours = hours.ToString("00");
                preventUpdating = false;
            }
        }

        private void MinutesTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ensure the minutes are valid when focus is lost
            if (int.TryParse(Minutes, out var minutes))
            {
                preventUpdating = true;
                Minutes = minutes.ToString("00");
                preventUpdating = false;
            }
        }
    }
}
