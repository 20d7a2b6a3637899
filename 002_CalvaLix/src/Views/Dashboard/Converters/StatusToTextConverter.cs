/*
 * Maps a SiteStatus to its localized title text. Online and Offline get their own titles, and
 * every other value gets the unknown title. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using CalvaLix.Common.Localization;
using CalvaLix.Models.Sites;

namespace CalvaLix.Views.Dashboard.Converters {

    public class StatusToTextConverter : MarkupExtension, IValueConverter {
        public StatusToTextConverter() { }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null becomes Unknown, so an unset status still shows the unknown title; a value of
            // another type fails the cast.
            var status = (SiteStatus?)value ?? SiteStatus.Unknown;
            return status switch {
                SiteStatus.Online => Loc.Get(LocKeys.Dashboard.Status_OnlineTitle),
                SiteStatus.Offline => Loc.Get(LocKeys.Dashboard.Status_OfflineTitle),
                _ => Loc.Get(LocKeys.Dashboard.Status_UnknownTitle)
            };
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
