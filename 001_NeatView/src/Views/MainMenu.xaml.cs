/*
 * Side menu control whose items, logo, logo height and footer template are dependency properties
 * for a host to bind. Items and the footer template are copied into the named child controls
 * ItemsList and Footer by change callbacks. Click handlers swap the visibility of the show and
 * close buttons and of the shadow overlay to open or dismiss the menu.
 */
using System.Collections;
using System.Windows;
using System.Windows.Media.Animation;
using NeatView.Controls;
using NeatView.ViewModels;

namespace NeatView.Views {
    public partial class MainMenu {

        public double LogoHeight {
            get => (double)GetValue(LogoHeightProperty);
            set => SetValue(LogoHeightProperty, value);
        }
        /// <summary>
        /// Runs on each FooterDataTemplate change; a new value that is not a DataTemplate, null
        /// included, leaves Footer with no template.
        /// </summary>
        private static void OnFooterDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
            ((MainMenu)o).Footer.ContentTemplate = args.NewValue as DataTemplate;
        }
        public DataTemplate FooterDataTemplate {
            get => (DataTemplate)GetValue(FooterDataTemplateProperty);
            set => SetValue(FooterDataTemplateProperty, value);
        }

        public MainMenu() {
            InitializeComponent();
        }

        public object Logo {
            get => GetValue(LogoProperty);
            set => SetValue(LogoProperty, value);
        }

        public IEnumerable Items {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        /// <summary>
        /// Registered with a change callback, so every new collection set here is pushed to
        /// ItemsList; the default is null.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(
                nameof(Items),
                typeof(IEnumerable),
                typeof(MainMenu),
                new PropertyMetadata(default(object),ItemsChangedCallback)
                );

        public static readonly DependencyProperty LogoProperty =
            DependencyProperty.Register(
                nameof(Logo),
                typeof(object),
                typeof(MainMenu),
                new PropertyMetadata(default(object))
                );
        /// <summary>
        /// When the host sets nothing, the logo height is 80.
        /// </summary>
        public static readonly DependencyProperty LogoHeightProperty =
            DependencyProperty.Register(
                nameof(LogoHeight),
                typeof(double),
                typeof(MainMenu),
                new PropertyMetadata(80.0)
            );
        public static readonly DependencyProperty FooterDataTemplateProperty =
            DependencyProperty.Register(nameof(FooterDataTemplate), typeof(DataTemplate), typeof(MainMenu), new PropertyMetadata(default(DataTemplate), OnFooterDataTemplateChanged));

        private static void ItemsChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs args) {
            ((MainMenu)o).ItemsList.ItemsSource = (IEnumerable)args.NewValue;
        }

        /// <summary>
        /// Puts the buttons and overlay back in their closed state without starting any storyboard.
        /// </summary>
        private void OnCloseMenuClick(object sender, RoutedEventArgs e) {
            ShowMenuButton.Visibility = Visibility.Visible;
            CloseMenuButton.Visibility = Visibility.Collapsed;
            ShadowOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gives the same visibility reset as OnCloseMenuClick, but first starts the
        /// CloseMenuStoryboard resource; FindResource throws if that key is not found.
        /// </summary>
        private void OnMenuButtonClick(object sender, RoutedEventArgs e) {
            var storyBoard = (Storyboard)FindResource("CloseMenuStoryboard");
            storyBoard.Begin();
            ShowMenuButton.Visibility = Visibility.Visible;
            CloseMenuButton.Visibility = Visibility.Collapsed;
            ShadowOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the menu by showing the close button and shadow overlay and hiding the show
        /// button.
        /// </summary>
        private void OnShowMenuClick(object sender, RoutedEventArgs e) {
            ShowMenuButton.Visibility = Visibility.Collapsed;
            CloseMenuButton.Visibility = Visibility.Visible;
            ShadowOverlay.Visibility = Visibility.Visible;
        }
    }
}
