/*
 * One-way converter from a string to Visibility. Null, empty or non-string values give Collapsed
 * and anything else gives Visible, so " " stays Visible. ProvideValue returns the instance, so
 * XAML can use it inline without a resource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CalvaLix.Views.Dashboard.Converters {

    public class EmptyStringToCollapsedConverter : MarkupExtension, IValueConverter {
        public EmptyStringToCollapsedConverter() { }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
