// 📄 Controls/BreadCrumbBar.xaml.cs
//
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NeatView.Controls
{
    /// <summary>
    /// Interaction logic for BreadCrumbBar.xaml
    /// </summary>
    public partial class BreadCrumbBar : UserControl
    {
        // Dependency property to track current path
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(nameof(Path), typeof(string), typeof(BreadCrumbBar), new PropertyMetadata(default(string)));

        // Dependency property to notify parent of crumb click event
        public static readonly DependencyProperty CrumbClickedCommandProperty = DependencyProperty.Register(nameof(CrumbClickedCommand), typeof(ICommand), typeof(BreadCrumbBar), new PropertyMetadata(default(ICommand)));

        // Public interface to dependency properties
        public string Path { get => (string)GetValue(PathProperty); set => SetValue(PathProperty, value); }
        /// <summary>
        /// The command receives the crumb's int index: its position among the slash-separated
        /// segments after leading and trailing slashes are trimmed.
        /// </summary>
        public ICommand CrumbClickedCommand { get => (ICommand)GetValue(CrumbClickedCommandProperty); set => SetValue(CrumbClickedCommandProperty, value); }

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(BreadCrumbBar), new PropertyMetadata(default(string)));
        public object Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }

        /// <summary>
        /// Constructor
        /// </summary>
        public BreadCrumbBar()
        {
            InitializeComponent();
            BreadCrumbs.CrumbClicked += OnCrumbClicked;
        }

        /// <summary>
        /// Event handler for when the crumb button is clicked
        /// </summary>
        /// <param name="index"></param>
        private void OnCrumbClicked(int index)
        {
            // Forward click to bound view model property if available
            if (CrumbClickedCommand != null && CrumbClickedCommand.CanExecute(index))
            {
                // Clicks are dropped when no command is bound or CanExecute returns false.
                CrumbClickedCommand.Execute(index);
            }
        }

        /// <summary>
        /// Event handler for when any dependency property has changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Rebuild panel of crumbs when path changes
            if (e.Property == PathProperty)
            {
                // The crumbs are rebuilt on every Path change. Setting the same string again
                // raises no change, so no rebuild happens.
                BreadCrumbs.BuildPath(Path);
            }

            // Make sure base method is called
            base.OnPropertyChanged(e);
        }
    }
}
