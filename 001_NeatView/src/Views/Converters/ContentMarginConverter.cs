/*
 * Turns a double into a margin with that value on top and 1 on the other edges; any other input
 * gives a zero margin.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using NeatView.Converters;

namespace NeatView.Views.Converters;

[Obfuscation(ApplyToMembers =true, Feature = "renaming", Exclude = true)]
internal class ContentMarginConverter : ValueConverterMarkupExtension<ContentMarginConverter> {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if(value is not double doubleValue) return new Thickness(0);
        // For example, 30.0 gives Thickness(1, 30, 1, 1).
        return new Thickness(1,doubleValue,1,1);
    }
}
