/*
 * Edits an int Value through a text field that accepts partial input while typing and keeps the
 * number within Min to Max. Text changes are coerced, parsed and clamped into Value, and Value
 * changes are written back as text; preventUpdating stops each write from re-entering the other
 * path. Value is clamped but the text is not, so the two can differ until focus is lost, when the
 * text is clamped and rewritten. Changing Min or Max re-runs the text coercion.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.Controls {
    /// <summary>
    /// Interaction logic for IntegerPicker.xaml
    /// </summary>
    public partial class IntegerPicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(IntegerPicker),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register(nameof(Min), typeof(int), typeof(IntegerPicker), new PropertyMetadata(Int32.MinValue, OnMinMaxChanged));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register(nameof(Max), typeof(int), typeof(IntegerPicker), new PropertyMetadata(Int32.MaxValue, OnMinMaxChanged));
        
        /// <summary>
        /// Defaults to "0" to match the default Value of 0.
        /// </summary>
        public static readonly DependencyProperty IntegerTextProperty =
            DependencyProperty.Register(nameof(IntegerText), typeof(string), typeof(IntegerPicker),
                new PropertyMetadata("0", OnIntegerTextChanged, CoerceIntegerTextValue));

        /// <summary>
        /// Raised while the control writes Value or IntegerText itself, so the matching change
        /// callback skips its update.
        /// </summary>
        private bool preventUpdating = false;
        
        public IntegerPicker()
        {
            InitializeComponent();
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int Min
        {
            get => (int)GetValue(MinProperty);
            set => SetValue(MinProperty, value);
        }

        public int Max
        {
            get => (int)GetValue(MaxProperty);
            set => SetValue(MaxProperty, value);
        }

        public string IntegerText
        {
            get => (string)GetValue(IntegerTextProperty);
            set => SetValue(IntegerTextProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (IntegerPicker)d;
            if (!picker.preventUpdating) {
                picker.UpdateIntegerText();
            }
        }
        
        private static void OnIntegerTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (IntegerPicker)d;
            if (!picker.preventUpdating) {
                picker.UpdateValue();
            }
        }
        
        private static void OnMinMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (IntegerPicker)d;
            // Re-runs coercion on the current text against the new bounds.
            picker.CoerceValue(IntegerTextProperty);
        }
        
        /// <summary>
        /// Empty text, and a lone "-" when Min is negative, are allowed as states while typing.
        /// Other text that does not parse, or that more digits could not bring back into Min to
        /// Max, returns the current text, so that keystroke has no effect. A value short of the
        /// range, such as the "1" of "15" with Min 10, is kept and clamped when focus is lost.
        /// </summary>
        private static object CoerceIntegerTextValue(DependencyObject d, object value) {
            var picker = (IntegerPicker)d;
            
            var newString = value as string ?? "";
            
            if (String.IsNullOrEmpty(newString)) {
                return newString;
            }
            if (newString == "-") {
                return picker.Min < 0 ? newString : picker.IntegerText;
            }
            
            if (!Int32.TryParse(newString, out var val)) {
                return picker.IntegerText;
            }
            
            // With Min 0 and Max 50, "5" passes, but "51" is refused and the text stays "5"; with
            // Min -20, "-3" passes but "-30" is refused.
            if ((val < picker.Min && val < 0) || (val > picker.Max && val >= 0)) {
                return picker.IntegerText;
            }
            return newString;
        }

        private void UpdateIntegerText()
        {
            preventUpdating = true;
            var intString = this.Value.ToString();
            if (IntegerText != intString) {
                IntegerText = intString;
            }
            preventUpdating = false;
        }

        private void UpdateValue()
        {
            preventUpdating = true;
            // Empty text and a lone "-" are states reached while typing, so Value keeps its last
            // number; the flag is cleared before this early return so that later edits are not
            // ignored.
            if (String.IsNullOrEmpty(IntegerText) || IntegerText == "-") {
                preventUpdating = false;
                return;
            }
            if (Int32.TryParse(IntegerText, out var val)) {
                // The clamp applies to Value and not to the text: with Min 10, typing "1" sets
                // Value to 10 while the box still shows "1", and the next "5" makes both 15.
                val = Math.Max(Min, Math.Min(Max, val));
                if (Value != val) {
                    this.Value = val;
                }
            }
            preventUpdating = false;
        }

        private void IntegerTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ensure the value is valid when focus is lost
            if (Int32.TryParse(IntegerText, out var val))
            {
                preventUpdating = true;
                
                // A parsed number is clamped and written to both the text and Value, so "1" with
                // Min 10 becomes "10".
                var valueForTextbox = Math.Max(Min, Math.Min(Max, val));
                if (valueForTextbox != val) {
                    IntegerText = valueForTextbox.ToString();
                }

                if (Value != valueForTextbox) {
                    Value = valueForTextbox;
                }
                
                preventUpdating = false;
            }
            else if (String.IsNullOrEmpty(IntegerText) || IntegerText == "-") {
                preventUpdating = true;
                // Empty or "-" text becomes 0 pulled into range, so with Min 3 and Max 9 the box
                // shows "3".
                var valueForTextbox = Math.Max(Min, Math.Min(Max, 0));
                IntegerText = valueForTextbox.ToString();
                Value = valueForTextbox;
                preventUpdating = false;
            }
        }

        /// <summary>
        /// A first left click into the unfocused box is consumed so it places no caret; after a 50
        /// ms wait the whole text is selected.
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
    }
}
