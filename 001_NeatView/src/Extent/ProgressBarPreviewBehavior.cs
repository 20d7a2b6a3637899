/*
 * Adds a hover preview to a ProgressBar used as a time track. Enabling EnablePreview subscribes
 * mouse-move, mouse-leave and Loaded handlers and gives the bar its own 100 ms DispatcherTimer,
 * stored in the private HideTimer property. While the mouse moves, a PreviewIndicator rectangle is
 * stretched from the current value to the pointer. When MaxDuration is set, a TooltipText label
 * above a TooltipRectangle shows the time at the pointer. Leaving clears the band and restarts the
 * timer, whose tick collapses the tooltip. All visuals are template parts found by name, so a
 * template without them gets less or no preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace NeatView.Extent
{
    /// <summary>
    /// ProgressBarのMouseホイールプレビュー用
    /// </summary>
    public static class ProgressBarPreviewBehavior
    {
        /// <summary>
        /// ProgressBarのMouseホイールプレビュー有効無効プロパティ
        /// </summary>
        public static readonly DependencyProperty EnablePreviewProperty =
            DependencyProperty.RegisterAttached(
                "EnablePreview",
                typeof(bool),
                typeof(ProgressBarPreviewBehavior),
                new PropertyMetadata(false, OnEnablePreviewChanged));

        /// <summary>
        /// ProgressBarの全体秒数プロパティ
        /// </summary>
        public static readonly DependencyProperty MaxDurationProperty =
            DependencyProperty.RegisterAttached(
                "MaxDuration",
                typeof(TimeSpan?),
                typeof(ProgressBarPreviewBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// A private attached property gives each ProgressBar its own hide timer, without a field
        /// per instance in this static class.
        /// </summary>
        private static readonly DependencyProperty HideTimerProperty =
          DependencyProperty.RegisterAttached(
              "HideTimer",
              typeof(DispatcherTimer),
              typeof(ProgressBarPreviewBehavior),
              new PropertyMetadata(null));

        /// <summary>
        /// ProgressBarのMouseホイールプレビュー有効無効を取得
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetEnablePreview(ProgressBar obj) => (bool)obj.GetValue(EnablePreviewProperty);

        /// <summary>
        /// ProgressBarのMouseホイールプレビュー有効無効を設定
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetEnablePreview(ProgressBar obj, bool value) => obj.SetValue(EnablePreviewProperty, value);

        /// <summary>
        /// ProgressBarの全体秒数プロパティを取得
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static TimeSpan? GetMaxDuration(ProgressBar obj) => (TimeSpan?)obj.GetValue(MaxDurationProperty);

        /// <summary>
        /// ProgressBarの全体秒数プロパティを設定
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetMaxDuration(ProgressBar obj, TimeSpan? value) => obj.SetValue(MaxDurationProperty, value);

        /// <summary>
        /// タイマーを取得
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static DispatcherTimer GetHideTimer(ProgressBar obj) => (DispatcherTimer)obj.GetValue(HideTimerProperty);

        /// <summary>
        /// タイマーを設定
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        private static void SetHideTimer(ProgressBar obj, DispatcherTimer value) => obj.SetValue(HideTimerProperty, value);

        /// <summary>
        /// プロパティ設定時の処理
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnEnablePreviewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProgressBar progressBar)
            {
                if ((bool)e.NewValue)
                {
                    // Loaded is hooked so the tooltip rectangle starts collapsed once the template
                    // exists.
                    progressBar.MouseMove += OnProgressBarMouseMove;
                    progressBar.MouseLeave += OnProgressBarMouseLeave;
                    progressBar.Loaded += OnProgressBarLoaded;

                    // Initialize timer
                    var timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(100)
                    };
                    // The lambda closes over this bar, so the shared static tick code knows which
                    // bar's tooltip to hide.
                    timer.Tick += (s, args) => OnHideTimerTick(progressBar);
                    // The timer is stored on the bar so the mouse handlers and the disable path
                    // can reach it.
                    SetHideTimer(progressBar, timer);
                }
                else
                {
                    // Disabling detaches the same three handlers that enabling attached.
                    progressBar.MouseMove -= OnProgressBarMouseMove;
                    progressBar.MouseLeave -= OnProgressBarMouseLeave;
                    progressBar.Loaded -= OnProgressBarLoaded;

                    var timer = GetHideTimer(progressBar);
                    if (timer != null)
                    {
                        // The timer is stopped so no tick fires after disabling, and the property
                        // is cleared just after.
                        timer.Stop();
                        timer.Tick -= (s, args) => OnHideTimerTick(progressBar);
                        SetHideTimer(progressBar, null);
                    }

                    // Ensure tooltip is hidden when preview is disabled
                    if (progressBar.Template != null)
                    {
                        // Template parts are optional; the rectangle and the text are each hidden
                        // when they exist.
                        var tooltipRectangle = progressBar.Template.FindName("TooltipRectangle", progressBar) as Rectangle;
                        if (tooltipRectangle != null)
                        {
                            tooltipRectangle.Visibility = Visibility.Collapsed;
                        }
                        if (progressBar.Template.FindName("TooltipText", progressBar) is TextBlock tooltipText)
                        {
                            tooltipText.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ProgressBarロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnProgressBarLoaded(object sender, RoutedEventArgs e)
        {
            // Before the template is applied there are no parts to find, so the handler returns;
            // only the rectangle is collapsed here, and the text keeps its template visibility.
            if (!(sender is ProgressBar progressBar) || progressBar.Template == null) return;

            var tooltipRectangle = progressBar.Template.FindName("TooltipRectangle", progressBar) as Rectangle;
            if (tooltipRectangle != null)
            {
                tooltipRectangle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// ProgressBarのマウスオーバー時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnProgressBarMouseMove(object sender, MouseEventArgs e)
        {
            if (!(sender is ProgressBar progressBar) || progressBar.Template == null) return;

            // タイマーが動いていたら止める
            var timer = GetHideTimer(progressBar);
            // A hide still pending from a recent leave is cancelled when the pointer comes back
            // within 100 ms, so the tooltip stays up.
            if (timer != null && timer.IsEnabled)
            {
                timer.Stop();
            }

            var maxDuration = GetMaxDuration(progressBar);
            var track = progressBar.Template.FindName("PART_Track", progressBar) as FrameworkElement;
            var previewIndicator = progressBar.Template.FindName("PreviewIndicator", progressBar) as Rectangle;
            var indicator = progressBar.Template.FindName("PART_Indicator", progressBar) as FrameworkElement;
            var tooltipRectangle = progressBar.Template.FindName("TooltipRectangle", progressBar) as Rectangle;
            var tooltipText = progressBar.Template.FindName("TooltipText", progressBar) as TextBlock;

            // Track, preview and indicator are required; the tooltip parts are optional and are
            // checked separately below.
            if (track == null || previewIndicator == null || indicator == null) return;

            var mousePosition = e.GetPosition(track);
            var totalWidth = track.ActualWidth;
            // ActualWidth is 0 before layout, and returning avoids dividing by it.
            if (totalWidth <= 0) return;

            // The pointer's position is turned into a 0–1 ratio. Example: on a 200-wide track, X
            // 150 gives 0.75, X −10 gives 0 and X 250 gives 1.
            double previewRatio = Math.Max(0, Math.Min(1, mousePosition.X / totalWidth));
            // When Maximum is 0 this ratio is NaN or infinity, the comparison below is false and
            // the preview width becomes 0.
            double currentRatio = progressBar.Value / progressBar.Maximum;

            if (previewRatio > currentRatio)
            {
                // Example: width 200, Value 30 of Maximum 100 gives a current ratio of 0.3; with
                // the pointer at 0.75 the band is (0.75 − 0.3) × 200 = 90 wide and starts at a
                // left margin of 60.
                double previewWidth = (previewRatio - currentRatio) * totalWidth;
                previewIndicator.Width = previewWidth;
                previewIndicator.Margin = new Thickness(currentRatio * totalWidth, 0, 0, 0);
            }
            else
            {
                // A pointer at or behind the current value shows no band.
                previewIndicator.Width = 0;
            }

            if (maxDuration.HasValue && tooltipRectangle != null && tooltipText != null)
            {
                // The time scales linearly with the ratio: MaxDuration 600 s at ratio 0.75 gives
                // 450 s, shown as 7:30.
                var previewTime = TimeSpan.FromSeconds(maxDuration.Value.TotalSeconds * previewRatio);
                string formattedTime = FormatTimeSpan(previewTime);
                tooltipText.Text = formattedTime;
                tooltipRectangle.Visibility = Visibility.Visible;
                tooltipText.Visibility = Visibility.Visible;
                // Measuring with unlimited space gives the new text's natural width before any
                // layout pass has run.
                tooltipText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double textWidth = tooltipText.DesiredSize.Width;
                // Set tooltip dimensions for visibility and proper centering
                double tooltipWidth = textWidth; // Width to fit text
                // The rectangle is exactly as wide as the text, with no extra padding.
                tooltipRectangle.Width = tooltipWidth;
                double tooltipLeft = mousePosition.X - (tooltipWidth / 2);
                // The label is centred on the pointer and kept inside the track. Example: track
                // 200, text 40, pointer 190 gives 170, clamped to 160. A label wider than the
                // track ends at 0.
                tooltipLeft = Math.Max(0, Math.Min(totalWidth - tooltipWidth, tooltipLeft));
                // Both parts get the same left offset through Canvas.Left, which takes effect
                // where they are placed in a Canvas.
                Canvas.SetLeft(tooltipRectangle, tooltipLeft);
                Canvas.SetLeft(tooltipText, tooltipLeft);
            }
            else if (tooltipRectangle != null)
            {
                // Without MaxDuration or a TooltipText, the tooltip is collapsed instead of shown
                // with stale text.
                tooltipRectangle.Visibility = Visibility.Collapsed;
                if (tooltipText != null)
                {
                    tooltipText.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// マウスが離れたときの処理
        /// </summary>
        private static void OnProgressBarMouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is ProgressBar progressBar) || progressBar.Template == null) return;

            var previewIndicator = progressBar.Template.FindName("PreviewIndicator", progressBar) as Rectangle;
            if (previewIndicator != null)
            {
                // The preview band disappears immediately on leave, while the tooltip waits for
                // the timer.
                previewIndicator.Width = 0;
            }

            var timer = GetHideTimer(progressBar);
            if (timer != null)
            {
                // Stop followed by Start restarts the full 100 ms countdown, even if one was
                // already running.
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// ツールチップ非表示用のタイマーが終了時の処理
        /// </summary>
        /// <param name="progressBar"></param>
        private static void OnHideTimerTick(ProgressBar progressBar)
        {
            var timer = GetHideTimer(progressBar);
            if (timer != null)
            {
                // Stopping on the first tick makes each leave hide the tooltip once, instead of
                // ticking repeatedly.
                timer.Stop(); // 一度停止
            }

            if (progressBar?.Template == null) return;

            var tooltipRectangle = progressBar.Template.FindName("TooltipRectangle", progressBar) as Rectangle;
            var tooltipText = progressBar.Template.FindName("TooltipText", progressBar) as TextBlock;

            if (tooltipRectangle != null)
            {
                tooltipRectangle.Visibility = Visibility.Collapsed;
            }
            if (tooltipText != null)
            {
                tooltipText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// TimeSpanを "h:mm:ss" もしくは "m:ss" 形式の文字列に変換する
        /// </summary>
        /// <param name="time">変換する TimeSpan</param>
        /// <returns>フォーマットされた文字列</returns>
        private static string FormatTimeSpan(TimeSpan time)
        {
            // Durations of an hour or more get an hour field. Example: 3725 s gives 1:02:05.
            if (time.TotalHours >= 1)
            {
                // TotalHours keeps counting past a day and the cast truncates, so 90000 s gives
                // 25:00:00.
                return $"{(int)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}";
            }
            else
            {
                // Under an hour the minutes are not padded, so 65 s gives 1:05 and 450 s gives
                // 7:30.
                return $"{time.Minutes}:{time.Seconds:D2}";
            }
        }
    }
}
