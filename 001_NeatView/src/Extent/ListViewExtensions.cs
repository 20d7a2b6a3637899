/*
 * Attached properties for a ListView: a command run when a row is middle-clicked, plus three
 * message properties (a data template, a background brush and a background opacity). Setting
 * MiddleClickCommand subscribes to the ListView's MouseDown. The handler ignores other buttons and
 * walks up the visual tree from the clicked element to the enclosing ListViewItem. It then runs
 * the command with that item's Content if the command can execute. The message properties have no
 * change callback and are never read in this class; they only hold values on the element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NeatView.Extent
{
    /// <summary>
    /// ListViewのExtension
    /// </summary>
    public class ListViewExtensions
    {
        /// <summary>
        /// 真ん中ボタンクリック操作設定
        /// </summary>
        public static readonly DependencyProperty MiddleClickCommandProperty =
            DependencyProperty.RegisterAttached(
                "MiddleClickCommand",
                typeof(ICommand),
                typeof(ListViewExtensions),
                new PropertyMetadata(null, OnMiddleClickCommandChanged)
            );

        /// <summary>
        /// メッセージ表示用のDataTemplateのプロパティ
        /// </summary>
        public static readonly DependencyProperty MessageDataTemplateProperty =
            DependencyProperty.RegisterAttached(
                "MessageDataTemplate",
                typeof(DataTemplate),
                typeof(ListViewExtensions),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// メッセージ背景の透明度プロパティ
        /// </summary>
        public static readonly DependencyProperty MessageBackgroundOpacityProperty =
            DependencyProperty.RegisterAttached(
                "MessageBackgroundOpacity",
                typeof(double),
                typeof(ListViewExtensions),
                new PropertyMetadata(0.0)
            );

        /// <summary>
        /// メッセージ背景色プロパティ
        /// </summary>
        public static readonly DependencyProperty MessageBackgroundProperty =
            DependencyProperty.RegisterAttached(
                "MessageBackground",
                typeof(Brush),
                typeof(ListViewExtensions),
                new PropertyMetadata(null)
            );

        #region 真ん中クリック操作対応

        /// <summary>
        /// 真ん中ボタンクリック操作設定イベントハンドラ
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ICommand GetMiddleClickCommand(DependencyObject obj) => (ICommand)obj.GetValue(MiddleClickCommandProperty);

        /// <summary>
        /// 真ん中ボタンクリック操作設定イベントハンドラ
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetMiddleClickCommand(DependencyObject obj, ICommand value) => obj.SetValue(MiddleClickCommandProperty, value);

        /// <summary>
        /// MiddleClickCommand プロパティが設定された際に呼ばれるコールバック
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMiddleClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a ListView is hooked; on other elements the command is stored but never
            // invoked.
            if (!(d is ListView target)) return;

            // The handler is removed when the old value was a command and added when the new one
            // is. Swapping command A for B leaves one subscription, and setting null removes it.
            // The command itself is fetched at click time.
            if (e.OldValue is ICommand) target.MouseDown -= OnMouseDown;
            if (e.NewValue is ICommand) target.MouseDown += OnMouseDown;
        }

        /// <summary>
        /// MouseDownイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ChangedButton is the button that raised this event, so left and right presses pass
            // through without being handled.
            if (e.ChangedButton != MouseButton.Middle) return;

            var listView = (ListView)sender;

            // クリックされたオブジェクトを辿って ListViewItem を探す
            var source = e.OriginalSource as DependencyObject;
            // Parents are followed until a ListViewItem or the tree root; clicks on empty space,
            // headers or scroll bars end with null.
            while (source != null && !(source is ListViewItem))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            // Without an item the event is left unhandled and no command runs.
            if (!(source is ListViewItem item)) return;

            // ここに到達したら ListViewItem はクリックされている
            e.Handled = true;

            // The command is read at click time rather than captured when subscribing, so a
            // rebound command takes effect immediately.
            var command = GetMiddleClickCommand(listView);
            // The row's Content is passed to both CanExecute and Execute. A null command or a
            // false CanExecute skips execution, though the event has already been marked handled.
            if (command?.CanExecute(item.Content) == true)
                command.Execute(item.Content);
        }
        #endregion

        #region メッセージ操作
        /// <summary>
        /// メッセージ表示用のDataTemplateを設定します。
        /// </summary>
        /// <param name="element">対象の要素</param>
        /// <param name="value">設定するDataTemplate</param>
        public static void SetMessageDataTemplate(DependencyObject element, DataTemplate value)
        {
            // The template is only stored; nothing in this class applies it.
            element.SetValue(MessageDataTemplateProperty, value);
        }

        /// <summary>
        /// メッセージ表示用のDataTemplateを取得します。
        /// </summary>
        /// <param name="element">対象の要素</param>
        /// <returns>設定されているDataTemplate</returns>
        public static DataTemplate GetMessageDataTemplate(DependencyObject element)
        {
            // Returns null when no template has been set.
            return (DataTemplate)element.GetValue(MessageDataTemplateProperty);
        }

        /// <summary>
        /// メッセージ背景の透明度を設定します。
        /// </summary>
        /// <param name="element">対象の要素</param>
        /// <param name="value">設定する透明度（0～1）</param>
        public static void SetMessageBackgroundOpacity(DependencyObject element, double value)
        {
            // The value is stored as given; nothing here clamps it to the 0–1 range named in its
            // summary.
            element.SetValue(MessageBackgroundOpacityProperty, value);
        }

        /// <summary>
        /// メッセージ背景の透明度を取得します。
        /// </summary>
        /// <param name="element">対象の要素</param>
        /// <returns>設定されている透明度</returns>
        public static double GetMessageBackgroundOpacity(DependencyObject element)
        {
            // An unset element yields the registered default of 0.0, so the cast always receives a
            // double.
            return (double)element.GetValue(MessageBackgroundOpacityProperty);
        }

        /// <summary>
        /// メッセージ背景色を設定します。
        /// </summary>
        /// <param name="element">対象の要素</param>
        /// <param name="value">設定するブラシ</param>
        public static void SetMessageBackground(DependencyObject element, Brush value)
        {
            // The brush is only stored; no callback reacts to a change.
            element.SetValue(MessageBackgroundProperty, value);
        }

        /// <summary>
        /// メッセージ背景色を取得します。
        /// </summary>
        /// <param name="element">対象の要素</param>
        /// <returns>設定されているブラシ</returns>
        public static Brush GetMessageBackground(DependencyObject element)
        {
            // Returns null when no brush has been set.
            return (Brush)element.GetValue(MessageBackgroundProperty);
        }
        #endregion
    }
}
