/*
 * Maps a SiteStatus to a brush from the application resources. Online and Offline each have their
 * own key, and Unknown or any other value uses the unknown key.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using CalvaLix.Models.Sites;

namespace CalvaLix.Views.Dashboard.Converters {

    public class StatusToBrushConverter : MarkupExtension, IValueConverter {
        public StatusToBrushConverter() { }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null binding value counts as Unknown; a boxed value of another type fails the
            // cast.
            var status = (SiteStatus?)value ?? SiteStatus.Unknown;
            var key = status switch {
                SiteStatus.Online => "Upw.Filter.Online",
                SiteStatus.Offline => "Upw.Filter.Offline",
                _ => "Upw.Filter.Unknown"
            };
            // Gray is used when the key is missing or does not hold a Brush.
            return System.Windows.Application.Current.TryFindResource(key) as Brush ?? Brushes.Gray;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
