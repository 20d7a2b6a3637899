using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace NeatView.Converters
{
    /// <summary>
    /// A converter usable straight from XAML as a markup extension, e.g. Converter="{c:MyConverter}";
    /// one shared instance per converter type.
    /// </summary>
    public abstract class ValueConverterMarkupExtension<T> : MarkupExtension, IValueConverter
        where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
