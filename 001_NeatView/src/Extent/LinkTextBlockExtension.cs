/*
 * Makes a TextBlock open its Link through the shell's default handler when pressed, provided the
 * link is a well-formed absolute URI.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace NeatView.Extent
{
    public static class LinkTextBlockExtension
    {
        public static readonly DependencyProperty LinkProperty =
           DependencyProperty.RegisterAttached("Link", typeof(string), typeof(LinkTextBlockExtension), new PropertyMetadata(null, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting Link on any element other than a TextBlock throws, even when the new value
            // is null.
            if (d is not TextBlock textBlock)
            {
                throw new Exception("Property can be only applied on textblock");
            }


            // Removing before adding keeps exactly one handler however often Link changes. The
            // handler stays after Link is cleared, and then finds no valid URI.
            textBlock.MouseDown -= TextBlockOnMouseDown;
            textBlock.MouseDown += TextBlockOnMouseDown;


        }

        private static void TextBlockOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var link = GetLink(sender as TextBlock);
            // Returns false for null and for relative paths, so those presses do nothing.
            if (Uri.IsWellFormedUriString(link, UriKind.Absolute))
            {
                // UseShellExecute must be true for the URI to open with its registered handler
                // instead of being started as a program file.
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
            }
        }

        public static void SetLink(DependencyObject element, string value)
        {
            element.SetValue(LinkProperty, value);
        }

        public static string GetLink(DependencyObject element)
        {
            return (string)element.GetValue(LinkProperty);
        }
    }
}
