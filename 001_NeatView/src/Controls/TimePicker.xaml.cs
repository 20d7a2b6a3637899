/*
 * Lets the user edit a time as hour and minute text plus, in 12-hour mode, an AM/PM toggle, kept
 * in step with a two-way bindable TimeSpan Value. Changes to Value flow into Hour, Minute and IsAm
 * through UpdateTimeComponents, and edits to those parts flow back through UpdateValue. The
 * preventUpdating flag stops each direction from triggering the other while it runs. Is24HFormat
 * sets both the hour range accepted by coercion and whether the AM/PM column is shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.Controls
{
    /// <summary>
    /// TimePicker.xaml の相互作用ロジック
    /// </summary>
    public partial class TimePicker : UserControl
    {
        /// <summary>
        /// Set while one sync direction writes properties so their change callbacks do not start
        /// the opposite sync; without it, setting Hour from Value would recompute Value from a
        /// half-updated Hour and Minute.
        /// </summary>
        private bool preventUpdating = false;

        public TimePicker()
        {
            InitializeComponent();

            // Must run after InitializeComponent because it touches the named AmPm column and
            // button; inside this class the call resolves to the private UpdateLayout below, not
            // the base layout pass.
            UpdateLayout();
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                nameof(Value), typeof(TimeSpan), typeof(TimePicker),
                new FrameworkPropertyMetadata(
                    default(TimeSpan),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged));

        public TimeSpan Value
        {
            get => (TimeSpan)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly DependencyProperty Is24HFormatProperty =
            DependencyProperty.Register(
                nameof(Is24HFormat),
                typeof(bool),
                typeof(TimePicker),
                new PropertyMetadata(false, OnIs24HFormatChanged));

        public bool Is24HFormat
        {
            get => (bool)GetValue(Is24HFormatProperty);
            set => SetValue(Is24HFormatProperty, value);
        }

        /// <summary>
        /// Held as text so empty or partial input can sit in the field; coercion only rejects
        /// numbers outside the hour range of the current format.
        /// </summary>
        public static readonly DependencyProperty HourProperty =
            DependencyProperty.Register(
                nameof(Hour),
                typeof(string),
                typeof(TimePicker),
                new PropertyMetadata("12", OnTimeComponentChanged, CoerceHourValue));

        public string Hour
        {
            get => (string)GetValue(HourProperty);
            set => SetValue(HourProperty, value);
        }

        public static readonly DependencyProperty MinuteProperty =
            DependencyProperty.Register(
                nameof(Minute),
                typeof(string),
                typeof(TimePicker),
                new PropertyMetadata("00", OnTimeComponentChanged, CoerceMinuteValue));

        public string Minute
        {
            get => (string)GetValue(MinuteProperty);
            set => SetValue(MinuteProperty, value);
        }

        public static readonly DependencyProperty AmPmTextProperty =
            DependencyProperty.Register(
                nameof(AmPmText),
                typeof(string),
                typeof(TimePicker),
                new PropertyMetadata("AM"));

        public string AmPmText
        {
            get => (string)GetValue(AmPmTextProperty);
            set => SetValue(AmPmTextProperty, value);
        }

        public static readonly DependencyProperty IsAmProperty =
            DependencyProperty.Register(
                nameof(IsAm),
                typeof(bool),
                typeof(TimePicker),
                new PropertyMetadata(true, OnIsAmChanged));

        public bool IsAm
        {
            get => (bool)GetValue(IsAmProperty);
            set => SetValue(IsAmProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timePicker = (TimePicker)d;
            if (!timePicker.preventUpdating)
            {
                timePicker.UpdateTimeComponents();
            }
        }

        private static void OnIs24HFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timePicker = (TimePicker)d;
            timePicker.UpdateLayout();
            timePicker.UpdateTimeComponents();
        }

        private static void OnTimeComponentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timePicker = (TimePicker)d;
            if (!timePicker.preventUpdating)
            {
                timePicker.UpdateValue();
            }
        }

        private static void OnIsAmChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timePicker = (TimePicker)d;
            timePicker.AmPmText = timePicker.IsAm ? "AM" : "PM";
            if (!timePicker.preventUpdating)
            {
                timePicker.UpdateValue();
            }
        }

        private static object CoerceHourValue(DependencyObject d, object value)
        {
            var timePicker = (TimePicker)d;
            string strValue = value as string ?? "";

            // Empty and non-numeric text pass through unchanged so the field can be cleared while
            // typing; UpdateValue later parses such text as 0.
            if (string.IsNullOrEmpty(strValue)) return strValue;
            if (!int.TryParse(strValue, out int hour)) return strValue;

            if (timePicker.Is24HFormat)
            {
                // An out-of-range number returns the current Hour, keeping the previous value; for
                // example typing 13 in 12-hour mode leaves the old hour in place.
                if (hour < 0 || hour > 23) return timePicker.Hour;
            }
            else
            {
                if (hour < 1 || hour > 12) return timePicker.Hour;
            }

            return strValue;
        }

        private static object CoerceMinuteValue(DependencyObject d, object value)
        {
            string strValue = value as string ?? "";

            if (string.IsNullOrEmpty(strValue)) return strValue;
            if (!int.TryParse(strValue, out int minute)) return strValue;

            if (minute < 0 || minute > 59)
            {
                var timePicker = (TimePicker)d;
                return timePicker.Minute;
            }

            return strValue;
        }

        private void UpdateLayout()
        {
            if (Is24HFormat)
            {
                AmPmColumn.Width = new GridLength(0);
                AmPmButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                AmPmColumn.Width = new GridLength(1, GridUnitType.Star);
                AmPmButton.Visibility = Visibility.Visible;
            }
        }

        private void UpdateTimeComponents()
        {
            preventUpdating = true; // コンポーネント更新

            var timeSpan = Value;

            if (Is24HFormat)
            {
                Hour = timeSpan.Hours.ToString("00");
            }
            else
            {
                // Maps 0-23 to 12-hour form: 0 shows as 12 AM, 13 as 1 PM, and 12 stays 12 with
                // IsAm false, since only hours below 12 count as AM.
                int displayHour = timeSpan.Hours == 0 ? 12 : (timeSpan.Hours > 12 ? timeSpan.Hours - 12 : timeSpan.Hours);
                Hour = displayHour.ToString();
                IsAm = timeSpan.Hours < 12;
            }

            Minute = timeSpan.Minutes.ToString("00");

            preventUpdating = false;
        }

        private void UpdateValue()
        {
            preventUpdating = true; // 全体を更新したくないので

            // TryParse leaves 0 when the text is empty or not numeric, so an unfinished field
            // counts as zero.
            int.TryParse(Hour, out var hour);
            int.TryParse(Minute, out var minute);

            if (Is24HFormat)
            {
                // hourそのまま
            }
            else
            {
                // Reverses the 12-hour display: 1 PM becomes 13, 12 PM stays 12, and 12 AM becomes
                // 0.
                if (!IsAm && hour != 12)
                {
                    hour += 12;
                }
                else if (IsAm && hour == 12)
                {
                    hour = 0;
                }
            }

            // Seconds are always 0 here, so any seconds in a bound Value are dropped once a field
            // is edited.
            var newValue = new TimeSpan(hour, minute, 0);
            // Because the guard flag is still set, the OnValueChanged echo does not rewrite the
            // text being typed; in 24-hour mode an hour typed as 7 is not turned into 07.
            if (Value != newValue)
            {
                Value = newValue;
            }

            preventUpdating = false;
        }

        private async void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;

            TextBox textBox = sender as TextBox;
            if (textBox == null) return;

            // On the first left click into an unfocused field the click is consumed after
            // focusing, and after a 50 ms delay the whole text is selected, so one click readies
            // the field for overwriting instead of placing the caret.
            if (!textBox.IsFocused)
            {
                textBox.Focus();
                e.Handled = true;

                // プレビューを切り分ける
                await Task.Delay(50);
                GuiUtils.Invoke(() =>
                {
                    textBox?.SelectAll();
                });
            }
        }

        private void AmPmButton_Click(object sender, RoutedEventArgs e)
        {
            IsAm = !IsAm;
        }

        private void MinuteTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Pads a valid minute to two digits, so 5 becomes 05, under the guard flag so no Value
            // recomputation runs; the number itself is unchanged.
            if (int.TryParse(Minute, out var minute))
            {
                preventUpdating = true;
                Minute = minute.ToString("00");
                preventUpdating = false;
            }
        }
    }
}
