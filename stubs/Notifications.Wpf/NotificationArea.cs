// Part of the Notifications.Wpf stand-in (see NotificationManager.cs): the area that holds the toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications.Wpf.Controls
{
    public enum NotificationPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    public class NotificationArea : ItemsControl
    {
        private static readonly List<WeakReference<NotificationArea>> Areas = new List<WeakReference<NotificationArea>>();

        public NotificationArea()
        {
            lock (Areas) Areas.Add(new WeakReference<NotificationArea>(this));
        }

        public NotificationPosition Position { get; set; } = NotificationPosition.BottomRight;

        public int MaxItems { get; set; } = int.MaxValue;

        /// <summary>The live area of that name, or null for a blank name or none.</summary>
        internal static NotificationArea Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (Areas)
            {
                Areas.RemoveAll(r => !r.TryGetTarget(out _));
                return Areas.Select(r => r.TryGetTarget(out var a) ? a : null).FirstOrDefault(a => a != null && a.Name == name);
            }
        }

        internal void Add(object content, TimeSpan expiration)
        {
            var card = content as UIElement ?? Card(content as NotificationContent ?? new NotificationContent { Message = content?.ToString() });
            var top = Position == NotificationPosition.TopLeft || Position == NotificationPosition.TopRight;
            if (top) Items.Insert(0, card); else Items.Add(card);
            while (Items.Count > MaxItems) Items.RemoveAt(top ? Items.Count - 1 : 0);

            var timer = new DispatcherTimer { Interval = expiration };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                Items.Remove(card);
            };
            timer.Start();
        }

        private static UIElement Card(NotificationContent content)
        {
            var accent = content.Type == NotificationType.Error ? Colors.IndianRed
                : content.Type == NotificationType.Warning ? Colors.Orange
                : content.Type == NotificationType.Success ? Colors.SeaGreen
                : Colors.SteelBlue;
            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
            text.Children.Add(new TextBlock { Text = content.Message, Foreground = Brushes.Gainsboro, TextWrapping = TextWrapping.Wrap });
            return new Border
            {
                Margin = new Thickness(8),
                Padding = new Thickness(12),
                Background = new SolidColorBrush(Color.FromRgb(0x20, 0x24, 0x30)),
                BorderBrush = new SolidColorBrush(accent),
                BorderThickness = new Thickness(4, 0, 0, 0),
                Child = text,
            };
        }
    }
}
