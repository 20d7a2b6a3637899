/*
 * One-way converter that turns a numeric value into Visibility by formatting it with the invariant
 * culture and parsing the text back as a double.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CalvaLix.Views.Dashboard.Heatmap {

    /// <summary>
    /// Visible when the bound number is positive; otherwise Collapsed.
    /// </summary>
    public class PositiveToVisibilityConverter : MarkupExtension, IValueConverter {

        public PositiveToVisibilityConverter() {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            double number;
            // Shows the element only above 0.5: 3 or 0.6 give Visible, while 0.5, 0, negatives,
            // null and unparsable text such as "abc" give Collapsed.
            return value != null && double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out number) && number > 0.5
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
