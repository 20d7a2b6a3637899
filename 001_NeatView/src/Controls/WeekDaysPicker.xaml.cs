/*
 * Keeps a comma-separated string of day numbers and seven boolean day properties in step in both
 * directions, with 1 for Sunday through 7 for Saturday. Setting Value rewrites all seven flags,
 * and setting any flag rebuilds Value. The preventUpdating field stops each update from setting
 * off the opposite one while it runs. Value binds two-way by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls
{
    public partial class WeekDaysPicker : UserControl
    {
        /// <summary>
        /// True while UpdateDayProperties or UpdateValue writes properties; both change callbacks
        /// then return at once. Without it, clearing the days would fire OnDayChanged and rebuild
        /// Value from half-cleared flags, overwriting the string being parsed.
        /// </summary>
        private bool preventUpdating = false;

        // Value property - string for days combination (e.g., "1,3,5" for Sunday,Tuesday,Thursday)
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                nameof(Value),
                typeof(string),
                typeof(WeekDaysPicker),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged));

        // Individual day properties
        public static readonly DependencyProperty MondayProperty =
            DependencyProperty.Register(
                nameof(Monday),
                typeof(bool),
                typeof(WeekDaysPicker),
                new PropertyMetadata(false, OnDayChanged));

        /// <summary>
        /// Like Monday, each remaining day defaults to false and sends its changes through
        /// OnDayChanged.
        /// </summary>
        public static readonly DependencyProperty TuesdayProperty =
            DependencyProperty.Register(
                nameof(Tuesday),
                typeof(bool),
                typeof(WeekDaysPicker),
                new PropertyMetadata(false, OnDayChanged));

        public static readonly DependencyProperty WednesdayProperty =
            DependencyProperty.Register(
                nameof(Wednesday),
                typeof(bool),
                typeof(WeekDaysPicker),
                new PropertyMetadata(false, OnDayChanged));

        public static readonly DependencyProperty ThursdayProperty =
            DependencyProperty.Register(
                nameof(Thursday),
                typeof(bool),
                typeof(WeekDaysPicker),
                new PropertyMetadata(false, OnDayChanged));

        public static readonly DependencyProperty FridayProperty =
            DependencyProperty.Register(
                nameof(Friday),
                typeof(bool),
                typeof(WeekDaysPicker),
                new PropertyMetadata(false, OnDayChanged));

        public static readonly DependencyProperty SaturdayProperty =
            DependencyProperty.Register(
                nameof(Saturday),
                typeof(bool),
                typeof(WeekDaysPicker),
                new PropertyMetadata(false, OnDayChanged));

        public static readonly DependencyProperty SundayProperty =
            DependencyProperty.Register(
                nameof(Sunday),
                typeof(bool),
                typeof(WeekDaysPicker),
                new PropertyMetadata(false, OnDayChanged));

        public WeekDaysPicker()
        {
            InitializeComponent();
        }

        // Value string property (e.g., "1,3,5")
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Individual day properties
        public bool Monday
        {
            get { return (bool)GetValue(MondayProperty); }
            set { SetValue(MondayProperty, value); }
        }

        public bool Tuesday
        {
            get { return (bool)GetValue(TuesdayProperty); }
            set { SetValue(TuesdayProperty, value); }
        }

        public bool Wednesday
        {
            get { return (bool)GetValue(WednesdayProperty); }
            set { SetValue(WednesdayProperty, value); }
        }

        public bool Thursday
        {
            get { return (bool)GetValue(ThursdayProperty); }
            set { SetValue(ThursdayProperty, value); }
        }

        public bool Friday
        {
            get { return (bool)GetValue(FridayProperty); }
            set { SetValue(FridayProperty, value); }
        }

        public bool Saturday
        {
            get { return (bool)GetValue(SaturdayProperty); }
            set { SetValue(SaturdayProperty, value); }
        }

        public bool Sunday
        {
            get { return (bool)GetValue(SundayProperty); }
            set { SetValue(SundayProperty, value); }
        }

        /// <summary>
        /// Also runs for the assignment made in UpdateValue, where preventUpdating is true, so the
        /// new string is not parsed back into the flags.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (WeekDaysPicker)d;

            if (!control.preventUpdating)
            {
                control.UpdateDayProperties();
            }
        }

        /// <summary>
        /// Shared by all seven day properties, so any single flag change rebuilds the whole Value.
        /// </summary>
        private static void OnDayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (WeekDaysPicker)d;

            if (!control.preventUpdating)
            {
                control.UpdateValue();
            }
        }

        // Update individual day properties based on Value string
        private void UpdateDayProperties()
        {
            // Set before the reset below so that the seven false assignments do not each rebuild
            // Value.
            preventUpdating = true;

            // Reset all days
            Sunday = Monday = Tuesday = Wednesday = Thursday = Friday = Saturday = false;

            // A null or empty Value leaves every day false.
            if (!string.IsNullOrEmpty(Value))
            {
                // Example: " 3, x,9,,1" splits into parts, drops the blank one, parses "3" to 3, "
                // x" to -1, "9" to 9 and "1" to 1, then keeps 3 and 1, which sets Tuesday and
                // Sunday. Out-of-range and unparsable parts are ignored, and a repeated number
                // just sets the same flag twice.
                var selectedDays = Value.Split(',')
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Select(s => {
                        int day;
                        return int.TryParse(s.Trim(), out day) ? day : -1;
                    })
                    .Where(day => day >= 1 && day <= 7)
                    .ToList();

                foreach (int day in selectedDays)
                {
                    switch (day)
                    {
                        case 1: // Sunday
                            Sunday = true;
                            break;
                        case 2: // Monday
                            Monday = true;
                            break;
                        case 3: // Tuesday
                            Tuesday = true;
                            break;
                        case 4: // Wednesday
                            Wednesday = true;
                            break;
                        case 5: // Thursday
                            Thursday = true;
                            break;
                        case 6: // Friday
                            Friday = true;
                            break;
                        case 7: // Saturday
                            Saturday = true;
                            break;
                    }
                }
            }

            // Cleared afterwards so that later changes to single days update Value again.
            preventUpdating = false;
        }

        // Update Value string based on individual day properties
        private void UpdateValue()
        {
            // Set so that writing Value below does not parse the string back into the days.
            preventUpdating = true;

            var selectedDays = new List<int>();

            // The fixed order means the result is always ascending: Sunday and Thursday give "1,5"
            // whatever order they were set in, and no days give an empty string.
            if (Sunday) selectedDays.Add(1);
            if (Monday) selectedDays.Add(2);
            if (Tuesday) selectedDays.Add(3);
            if (Wednesday) selectedDays.Add(4);
            if (Thursday) selectedDays.Add(5);
            if (Friday) selectedDays.Add(6);
            if (Saturday) selectedDays.Add(7);

            string newValue = string.Join(",", selectedDays);

            // Skipping an equal value avoids a redundant set; a Value written in another form,
            // such as "5,1", is rewritten to "1,5" on the next day change.
            if (Value != newValue)
            {
                Value = newValue;
            }

            // Cleared only after Value is written, so the OnValueChanged call it triggers is
            // skipped.
            preventUpdating = false;
        }
    }
}
