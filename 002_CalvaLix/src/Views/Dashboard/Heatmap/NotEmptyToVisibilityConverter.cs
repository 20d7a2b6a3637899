/*
 * One-way converter that shows an element only when the bound value is a string containing at
 * least one non-whitespace character.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CalvaLix.Views.Dashboard.Heatmap {

    /// <summary>
    /// Visible when the bound string has content; otherwise Collapsed.
    /// </summary>
    public class NotEmptyToVisibilityConverter : MarkupExtension, IValueConverter {

        public NotEmptyToVisibilityConverter() {
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // This uses IsNullOrWhiteSpace rather than IsNullOrEmpty, so " " and "\t" give
            // Collapsed, as do null and values that are not strings.
            return string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
