using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using CalvaLix.Common.Localization;

namespace CalvaLix.Views.Converters {

    /// <summary>
    /// MultiValue converter that maps a widget skin group id (value 0) to its localized
    /// display name uppercased. Falls back to the raw group id when no translation exists.
    /// </summary>
    public class SkinGroupNameConverter : MarkupExtension, IMultiValueConverter {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {

            // Null, empty or non-string first values yield an empty string.
            var groupId = values != null && values.Length > 0 ? values[0] as string : null;
            if (string.IsNullOrEmpty(groupId)) {
                return string.Empty;
            }

            var text = Loc.Get("Dashboard.Add_Dialog.Group." + groupId);
            // Loc.Get is treated as missing when it returns null or text starting with "[", so the
            // raw group id is shown instead.
            if (text == null || text.StartsWith("[")) {
                return groupId.ToUpperInvariant();
            }
            return text.ToUpperInvariant();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
