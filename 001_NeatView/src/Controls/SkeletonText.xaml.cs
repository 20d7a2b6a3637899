/*
 * Backs a placeholder for lines of text by keeping a list of random widths, one per line, exposed
 * through LineWidths. Lines, LineHeight and CornerRadius are settable from outside, while
 * LineWidths has a private setter. The list is rebuilt whenever Lines changes, and once in the
 * constructor for the default of three lines.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls {
    /// <summary>
    /// SkeletonText.xaml 的交互逻辑
    /// </summary>
    public partial class SkeletonText : UserControl {
        public static readonly DependencyProperty LinesProperty =
            DependencyProperty.Register(
                nameof(Lines), typeof(int), typeof(SkeletonText),
                new PropertyMetadata(3, OnLinesChanged));

        public static readonly DependencyProperty LineHeightProperty =
            DependencyProperty.Register(
                nameof(LineHeight), typeof(double), typeof(SkeletonText),
                new PropertyMetadata(14d));


        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius), typeof(CornerRadius), typeof(SkeletonText),
                new PropertyMetadata(new CornerRadius(3)));
        
        
        public static readonly DependencyProperty LineWidthsProperty =
            DependencyProperty.Register(
                nameof(LineWidths), typeof(IEnumerable<double>), typeof(SkeletonText),
                new PropertyMetadata(null));
        
        /// <summary>
        /// Shared by every instance, so each rebuild draws fresh numbers from one sequence.
        /// </summary>
        private static readonly Random Rng = new Random();

        public int Lines {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }

        public double LineHeight {
            get => (double)GetValue(LineHeightProperty);
            set => SetValue(LineHeightProperty, value);
        }

        public CornerRadius CornerRadius {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public IEnumerable<double> LineWidths {
            get => (IEnumerable<double>)GetValue(LineWidthsProperty);
            private set => SetValue(LineWidthsProperty, value);
        }

        public SkeletonText() {
            InitializeComponent();
            // The Lines callback fires only on a change, so the default count needs this explicit
            // first build.
            RebuildWidths(Lines);
        }

        private static void OnLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((SkeletonText)d).RebuildWidths((int)e.NewValue);
        }

        /// <summary>
        /// Each width falls from 0.75 up to 1.0, except the last of two or more lines, which gets
        /// 0.4 up to 0.65 so the block ends short; a single line gets the long range, and a count
        /// of zero gives an empty list.
        /// </summary>
        private void RebuildWidths(int count) {
            var widths = new List<double>(count);
            
            for (int i = 0; i < count; i++) {
                double w = i == count - 1 && count > 1
                    ? 0.4 + Rng.NextDouble() * 0.25
                    : 0.75 + Rng.NextDouble() * 0.25;
                widths.Add(w);
            }
            // A new list object is assigned every time, so the property always changes and
            // bindings are notified.
            LineWidths = widths;
        }
    }
}
