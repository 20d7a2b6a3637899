using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NeatView.ViewModels;

namespace NeatView.Controls
{
    /// <summary>
    /// Hosts dialog view models: ShowStaticDialog puts one in place as the content, ShowDialog lays
    /// one over it and completes when that dialog closes. The view of a dialog is its DialogControl,
    /// created with the view model, whose Loaded event reaches the view model's LoadedCommand.
    /// </summary>
    public class SubDialogOverlay : ContentControl, IDisposable
    {
        private static readonly Brush ModalBackdrop = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
        private Grid _layers;
        private object _backgroundResourceKey;
        private DialogViewModel _staticDialog;
        private readonly System.Collections.Generic.List<DialogViewModel> _shown = new System.Collections.Generic.List<DialogViewModel>();

        static SubDialogOverlay()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var layers = new FrameworkElementFactory(typeof(Grid), "PART_Layers");
            root.AppendChild(layers);
            TemplateProperty.OverrideMetadata(typeof(SubDialogOverlay),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(SubDialogOverlay)) { VisualTree = root }));
            FocusableProperty.OverrideMetadata(typeof(SubDialogOverlay), new FrameworkPropertyMetadata(false));
        }

        /// <summary>Setting it shows that dialog as the content, for overlays made in XAML.</summary>
        public static readonly DependencyProperty DialogProperty = DependencyProperty.Register(nameof(Dialog), typeof(DialogViewModel),
            typeof(SubDialogOverlay), new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is DialogViewModel dialog) ((SubDialogOverlay)d).ShowStaticDialog(dialog);
            }));

        public DialogViewModel Dialog
        {
            get => (DialogViewModel)GetValue(DialogProperty);
            set => SetValue(DialogProperty, value);
        }

        /// <summary>Shown dialogs fade in while this is on.</summary>
        public bool IsAnimationEnabled { get; set; } = true;

        /// <summary>The resource key of the overlay's background; null clears it.</summary>
        public object BackgroundResourceKey
        {
            get => _backgroundResourceKey;
            set
            {
                _backgroundResourceKey = value;
                if (value == null) ClearValue(BackgroundProperty);
                else SetResourceReference(BackgroundProperty, value);
            }
        }

        /// <summary>Raised by Dispose, so whoever made the overlay can take it away.</summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Shows the dialog over the content until it closes. A cancelable dialog closes with false
        /// on a click beside it or on Esc.
        /// </summary>
        public async Task ShowDialog(DialogViewModel dialog, bool isCancelable = false, object backgroundResourceKey = null,
            bool isModal = true, bool stretch = false, Thickness? margin = null)
        {
            ApplyTemplate();
            _layers = _layers ?? (Grid)GetTemplateChild("PART_Layers");
            var view = CreateView(dialog);
            view.HorizontalAlignment = stretch ? HorizontalAlignment.Stretch : HorizontalAlignment.Center;
            view.VerticalAlignment = stretch ? VerticalAlignment.Stretch : VerticalAlignment.Center;
            view.Margin = margin ?? new Thickness(24);

            var backdrop = new Border { Background = isModal ? ModalBackdrop : Brushes.Transparent };
            if (backgroundResourceKey != null) backdrop.SetResourceReference(Border.BackgroundProperty, backgroundResourceKey);
            var layer = new Grid();
            layer.Children.Add(backdrop);
            layer.Children.Add(view);
            if (isCancelable)
            {
                backdrop.MouseLeftButtonDown += (_, _) => dialog.CloseDialog(false);
                layer.PreviewKeyDown += (_, e) =>
                {
                    if (e.Key != Key.Escape || e.Handled) return;
                    e.Handled = true;
                    dialog.CloseDialog(false);
                };
            }

            _layers.Children.Add(layer);
            _shown.Add(dialog);
            FadeIn(view);
            try
            {
                await dialog.WaitUntilClosed();
            }
            finally
            {
                _shown.Remove(dialog);
                _layers.Children.Remove(layer);
            }
        }

        /// <summary>
        /// Puts the dialog in place as the content and returns at once; with closePrevious the
        /// dialogs shown over the content and the one it replaces are closed.
        /// </summary>
        public void ShowStaticDialog(DialogViewModel dialog, bool closePrevious = false, object backgroundResourceKey = null)
        {
            var previous = _staticDialog;
            _staticDialog = dialog;
            if (backgroundResourceKey != null) BackgroundResourceKey = backgroundResourceKey;
            var view = CreateView(dialog);
            Content = view;
            FadeIn(view);
            if (!closePrevious) return;
            foreach (var shown in _shown.ToList()) shown.CloseDialog(false);
            if (previous != null && !ReferenceEquals(previous, dialog)) previous.CloseDialog();
        }

        private UserControl CreateView(DialogViewModel dialog)
        {
            dialog.Overlay = this;
            var type = dialog.DialogControl;
            var constructor = type.GetConstructors().FirstOrDefault(c =>
                c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsInstanceOfType(dialog));
            var view = (UserControl)(constructor != null ? constructor.Invoke(new object[] { dialog }) : Activator.CreateInstance(type));
            if (view.DataContext == null) view.DataContext = dialog;
            view.Loaded += (_, e) => dialog.LoadedCommand.Execute(e);
            return view;
        }

        private void FadeIn(UIElement view)
        {
            if (IsAnimationEnabled) view.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(150)));
        }

        public void Dispose()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A layer over the window that makes overlays on demand; each goes away when disposed.
    /// </summary>
    public class DialogsControl : Grid
    {
        public SubDialogOverlay Create()
        {
            var overlay = new SubDialogOverlay();
            Children.Add(overlay);
            overlay.Disposed += (_, _) => Children.Remove(overlay);
            return overlay;
        }
    }
}
