/*
 * Runs work on the WPF UI thread and walks the visual and logical trees. Invoke and BeginInvoke
 * each pick one of three paths: run the action inline, marshal it to Application.Current's
 * dispatcher, or, with no Application, use the calling thread's own dispatcher. The tree helpers
 * climb parents or search children recursively, and return null or default when nothing matches.
 * The extension methods also reach the main window's dialog overlay and the first item of a
 * collection view.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NeatView.Controls;

namespace NeatView.Misc
{
    public static class GuiUtils
    {
        public static void Invoke(Action action, bool check = true)
        {
            var app = Application.Current;

            if (app != null)
            {
                // With check false the call goes through Dispatcher.Invoke even on the UI thread,
                // instead of calling the action directly.
                if (check && Thread.CurrentThread == Application.Current.Dispatcher.Thread)
                    action();
                else
                    Application.Current.Dispatcher.Invoke(action);
            }
            else
            {
                // Without an Application the calling thread's dispatcher is used;
                // Dispatcher.CurrentDispatcher creates one for that thread if it has none.
                Dispatcher.CurrentDispatcher.Invoke(action);
            }
        }

        public static void BeginInvoke(Action action)
        {
            var app = Application.Current;

            if (app != null)
            {
                // On the UI thread the action runs at once and synchronously, not queued, so a
                // caller there gets no deferral. On any other thread it is queued and this returns
                // without waiting.
                if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
                    action();
                else
                    Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(action);
            }
        }

        public static SubDialogOverlay GetRootDialog(this Application app)
        {
            // Null when there is no main window or it is not a TabbedWindow.
            return (app.MainWindow as Views.TabbedWindow)?.SubDialogOverlay;
        }
        
        public static T First<T>(this ICollectionView view)
        {
            var enumerator = view.GetEnumerator();

            if (enumerator == null)
                return default(T);

            // An empty view yields default(T); otherwise the first element is cast to T.
            if (!enumerator.MoveNext())
                return default(T);

            return (T)enumerator.Current;
        }

        public static TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
            where TChildItem : DependencyObject
        {
            // Depth-first: child i and its whole subtree are searched before child i+1, so the
            // first match in that order wins, not necessarily the shallowest one.
            for (int i = 0
                ; i < VisualTreeHelper.GetChildrenCount(obj)
                ; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is TChildItem)
                    return (TChildItem)child;

                TChildItem childOfChild = FindVisualChild<TChildItem>(child);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        public static T FindParent<T>(this DependencyObject child) where T : class
        {
            // Climbs visual parents until one is a T. The starting element itself is never
            // returned, and any exception during the walk gives null.
            try
            {
                var parentObject = VisualTreeHelper.GetParent(child);

                if (parentObject == null) return null;

                var parent = parentObject as T;

                // previously child was not of specified type, so continue with parent
                return parent ?? FindParent<T>(parentObject);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True when obj is the child itself or one of its visual ancestors; the loop ends at the
        /// root, where GetParent returns null.
        /// </summary>
        public static bool IsPartOfControl(DependencyObject child, UIElement obj)
        {
            if (child == obj)
                return true;

            var currentParent = VisualTreeHelper.GetParent(child);
            while (currentParent != null && currentParent != obj)
            {
                currentParent = VisualTreeHelper.GetParent(currentParent);
            }
            
            return currentParent != null;
        }

        public static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;

            // Content elements are not visuals, so this branch returns without reaching
            // VisualTreeHelper: it tries the content parent first, then the logical parent, and
            // otherwise returns null.
            if (obj is ContentElement contentElement)
            {
                var parentContentElement = ContentOperations.GetParent(contentElement);
                if (parentContentElement != null)
                    return parentContentElement;

                var fce = contentElement as FrameworkContentElement;
                return fce?.Parent;
            }

            // A framework element prefers its logical parent and falls back to the visual parent
            // only when Parent is null.
            if (obj is FrameworkElement frameworkElement)
            {
                var parentFrameworkElement = frameworkElement.Parent;
                if (parentFrameworkElement != null) return parentFrameworkElement;
            }

            return VisualTreeHelper.GetParent(obj);
        }
    }
}
