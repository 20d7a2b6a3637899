using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using NeatView.Converters;

namespace CalvaLix.Views.Converters {

    /// <summary>
    /// Converts a 2-letter language id (e.g. "en", "de") to its bundled flag
    /// BitmapImage, so settings UIs can show a flag next to a language name.
    /// </summary>
    public class LanguageFlagConverter : ValueConverterMarkupExtension<LanguageFlagConverter> {

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            
            // Non-string or empty values yield null, which shows no image.
            var code = value as string;
            if (string.IsNullOrEmpty(code)) {
                return null;
            }

            try {
                // The code is lowercased so "EN" and "en" map to the same resource file.
                return new BitmapImage(new Uri("pack://application:,,,/CalvaLix;component/FlagIcons/" + code.ToLowerInvariant() + ".png", UriKind.Absolute));
            } catch {
                return null;
            }
        }
    }
}
