/*
 * One-way converter that collapses an element when the bound value is null and shows it otherwise,
 * so an empty string or 0 still gives Visible. ProvideValue returns the instance for inline XAML
 * use.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CalvaLix.Views.Dashboard.Converters {
    public class NullToCollapsedConverter : MarkupExtension, IValueConverter {
        public NullToCollapsedConverter() { }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
