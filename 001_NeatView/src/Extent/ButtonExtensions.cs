/*
 * Attached properties that style buttons and give them behaviour. Many only store a value, while
 * the change callbacks of PopupDialog, ContextMenuItemsSource, IsToggleButton and IsExpanderButton
 * attach or detach Click handlers. On each click, a popup dialog or a context menu is built fresh.
 * Context menus are tracked per button in a static dictionary, so a second click closes the first
 * menu and cleanup runs when a menu closes. The two async swap methods show a temporary icon or
 * content for a delay and then restore it, counting overlapping swaps per button so only the last
 * one restores the real value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Threading.Tasks;
using NeatView.Enum;
using NeatView.ViewModels;

namespace NeatView.Extent
{
    public class ButtonExtensions
    {
        /// <summary>
        /// Maps a button to the menu it last opened. An entry is removed when that menu closes or
        /// when the button is clicked again, and while it exists the static dictionary holds
        /// references to both the button and the menu.
        /// </summary>
        private static readonly Dictionary<Button, ContextMenu> _activeMenus = new Dictionary<Button, ContextMenu>();
        public static readonly DependencyProperty HotKeyTextProperty =
            DependencyProperty.RegisterAttached("HotKeyText", typeof(string), typeof(ButtonExtensions), new PropertyMetadata(null));
        public static readonly DependencyProperty ImageProperty = DependencyProperty.RegisterAttached("Image", typeof(object), typeof(ButtonExtensions), new PropertyMetadata(null));
        public static readonly DependencyProperty ButtonTypeProperty =
            DependencyProperty.RegisterAttached("ButtonType", typeof(ButtonType), typeof(ButtonExtensions), new PropertyMetadata(ButtonType.Default));
        public static readonly DependencyProperty HideDropDownIconProperty =
            DependencyProperty.RegisterAttached("HideDropDownIcon", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static readonly DependencyProperty NoRoundedCornersProperty =
            DependencyProperty.RegisterAttached("NoRoundedCorners", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static readonly DependencyProperty ScaleOnHoverProperty =
            DependencyProperty.RegisterAttached("ScaleOnHover", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static readonly DependencyProperty ButtonColorProperty =
            DependencyProperty.RegisterAttached("ButtonColor", typeof(ButtonColor), typeof(ButtonExtensions), new PropertyMetadata(ButtonColor.None));
        public static void SetCornerRadius(UIElement element, CornerRadius value) =>
            element.SetValue(CornerRadiusProperty, value);

        public static CornerRadius GetCornerRadius(UIElement element) =>
            (CornerRadius)element.GetValue(CornerRadiusProperty);

        /// <summary>
        /// The default corner radius is 5 on every side. Its accessors take UIElement, unlike the
        /// other properties, which take DependencyObject.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius),
                typeof(ButtonExtensions),
                new FrameworkPropertyMetadata(new CornerRadius(5)));

        #region New in 1.6
        public static void SetHotKeyText(DependencyObject element, string value) => element.SetValue(HotKeyTextProperty, value);

        public static string GetHotKeyText(DependencyObject element) => (string)element.GetValue(HotKeyTextProperty);

        public static void SetButtonType(DependencyObject element, ButtonType value) => element.SetValue(ButtonTypeProperty, value);

        public static ButtonType GetButtonType(DependencyObject element) => (ButtonType)element.GetValue(ButtonTypeProperty);

        public static void SetHideDropDownIcon(DependencyObject element, bool value) => element.SetValue(HideDropDownIconProperty, value);

        public static bool GetHideDropDownIcon(DependencyObject element) => (bool)element.GetValue(HideDropDownIconProperty);

        public static void SetNoRoundedCorners(DependencyObject element, bool value) => element.SetValue(NoRoundedCornersProperty, value);

        public static bool GetNoRoundedCorners(DependencyObject element) => (bool)element.GetValue(NoRoundedCornersProperty);

        public static void SetScaleOnHover(DependencyObject element, bool value) => element.SetValue(ScaleOnHoverProperty, value);

        public static bool GetScaleOnHover(DependencyObject element) => (bool)element.GetValue(ScaleOnHoverProperty);

        public static void SetButtonColor(DependencyObject element, ButtonColor value) => element.SetValue(ButtonColorProperty, value);

        public static ButtonColor GetButtonColor(DependencyObject element) => (ButtonColor)element.GetValue(ButtonColorProperty);
        #endregion

        #region New in 1.7




        public static DialogViewModel GetPopupDialog(DependencyObject obj) =>
            (DialogViewModel)obj.GetValue(PopupDialogProperty);

        public static void SetPopupDialog(DependencyObject obj, DialogViewModel value) =>
            obj.SetValue(PopupDialogProperty, value);

        public static readonly DependencyProperty PopupDialogProperty =
            DependencyProperty.RegisterAttached("PopupDialog", typeof(DialogViewModel), typeof(ButtonExtensions),
                new PropertyMetadata(null, PopupDialogChangedCallback));

        /// <summary>
        /// Only a Button gets this behaviour; on any other element the value is stored but has no
        /// effect.
        /// </summary>
        private static void PopupDialogChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            if (source is not Button sender)
                return;

            // The one click handler reads the dialog at click time, so a change shows the new
            // dialog, and clearing the property removes the handler.
            sender.Click -= PopupDialogButton_Click;
            // With a dialog set, the dropdown arrow shows and the ContextMenuService is switched
            // off, so a right-click menu can't open alongside the popup; clearing the property
            // reverses both.
            sender.SetValue(DropdownArrowProperty, args.NewValue is not null);
            sender.SetValue(ContextMenuService.IsEnabledProperty, args.NewValue is null);
            if (args.NewValue is not null)
                sender.Click += PopupDialogButton_Click;
        }

        /// <summary>
        /// Builds a new Popup on every click, links it to the dialog through RelatedPopup, and
        /// shows the dialog inside a SubDialogOverlay wrapped in a padded Border.
        /// </summary>
        private static void PopupDialogButton_Click(object o, RoutedEventArgs eventArgs)
        {
            var sender = (Button)o;
            // The handler is attached only while the property is non-null, so a dialog is expected
            // here.
            var dialog = GetPopupDialog(sender);
            Popup popup = new Popup();
            dialog.RelatedPopup = popup;
            var overlay = new Controls.SubDialogOverlay();

            Border border = new Border()
            {
                Child = overlay,
                Padding = new Thickness(8),
            };


            // FindResource throws if the key is missing; the as cast gives a null style if the
            // resource is found but is not a Style.
            border.Style = Application.Current.FindResource("PopupBorderAdornerStyle") as Style;
            popup.Child = border;
            // Lets the popup draw with a transparent background, so only the styled border and its
            // content are visible.
            popup.AllowsTransparency = true;

            // The content is filled before the popup opens, so it is already complete when first
            // shown.
            overlay.ShowStaticDialog(dialog, true, null);

            popup.PlacementTarget = sender;
            // With StaysOpen false, WPF closes the popup when the user clicks outside it.
            popup.StaysOpen = false;
            popup.IsOpen = true;
        }



        public static void SetMouseOverBrush(DependencyObject element, Brush value) => element.SetValue(MouseOverBrushProperty, value);
        public static Brush GetMouseOverBrush(DependencyObject element) => (Brush)element.GetValue(MouseOverBrushProperty);
        public static readonly DependencyProperty MouseOverBrushProperty = DependencyProperty.RegisterAttached("MouseOverBrush", typeof(Brush), typeof(ButtonExtensions), new PropertyMetadata(null));

        public static void SetIsBusy(DependencyObject element, bool value) => element.SetValue(IsBusyProperty, value);
        public static bool GetIsBusy(DependencyObject element) => (bool)element.GetValue(IsBusyProperty);
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.RegisterAttached("IsBusy", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));

        public static void SetIsAccent(DependencyObject element, bool value) => element.SetValue(IsAccentProperty, value);
        public static bool GetIsAccent(DependencyObject element) => (bool)element.GetValue(IsAccentProperty);
        public static readonly DependencyProperty IsAccentProperty =
            DependencyProperty.RegisterAttached("IsAccent", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));

        #endregion
        #region New in 1.8
        public static void SetContextMenuItemsSource(DependencyObject element, IEnumerable value) => element.SetValue(ContextMenuItemsSourceProperty, value);
        public static IEnumerable GetContextMenuItemsSource(DependencyObject element) => (IEnumerable)element.GetValue(ContextMenuItemsSourceProperty);
        public static readonly DependencyProperty ContextMenuItemsSourceProperty =
            DependencyProperty.RegisterAttached("ContextMenuItemsSource", typeof(IEnumerable), typeof(ButtonExtensions), new PropertyMetadata(null, ContextMenuItemsPropertyChangedCallback));

        /// <summary>
        /// Follows the same pattern as the popup dialog: a source turns on the arrow and the click
        /// handler and turns off the right-click menu, and clearing it reverses all three.
        /// </summary>
        private static void ContextMenuItemsPropertyChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            if (source is not Button sender)
                return;

            // The handler is removed first, so setting a new non-null source never attaches it
            // twice.
            sender.Click -= Button_ClickHandler;

            // populate context menu if required
            if (args.NewValue != null)
            {
                sender.SetValue(DropdownArrowProperty, true);
                sender.SetValue(ContextMenuService.IsEnabledProperty, false);
                sender.Click += Button_ClickHandler;
            }
            else
            {
                sender.SetValue(DropdownArrowProperty, false);
                sender.SetValue(ContextMenuService.IsEnabledProperty, true);
            }
        }
        /// <summary>
        /// Opens a context menu under the button on each click, built from fresh clones of the
        /// current ContextMenuItemsSource items.
        /// </summary>
        private static void Button_ClickHandler(object sender, RoutedEventArgs eventArgs)
        {
            var button = sender as Button;
            if (button is null)
                return;

            // force refresh context menu items if data is bound
            button.GetBindingExpression(ContextMenuItemsSourceProperty)?.UpdateTarget();

            // close existing menu if open
            if (_activeMenus.TryGetValue(button, out var existingMenu))
            {
                existingMenu.IsOpen = false;
                // Setting IsOpen to false can raise Closed, whose handler also cleans up and
                // removes the entry. Both steps tolerate running twice: the second cleanup finds
                // no items, and the second Remove finds no key.
                CleanupMenu(existingMenu);
                _activeMenus.Remove(button);
            }

            // create and setup new context menu
            var menuItemsSource = GetContextMenuItemsSource(button);
            // If the source is null, no new menu opens; any earlier menu has already been closed
            // above.
            if (menuItemsSource is null)
                return;

            // The value of ContextMenuItemCommandProperty on the button is passed in as the
            // parameter for every cloned item.
            var contextMenu = new ContextMenu
            {
                // Clone items to avoid consuming the same items in multiple menus
                ItemsSource = CloneMenuItems(menuItemsSource, GetContextMenuItemCommandProperty(button)),
                PlacementTarget = button
            };

            // Attach cleanup on menu close
            contextMenu.Closed += (s, _) =>
            {
                // The lambda captures the button, so closing the menu removes the entry without
                // searching the dictionary.
                CleanupMenu((ContextMenu)s);
                _activeMenus.Remove(button);
            };

            // Registered before the menu opens, so a later click on the same button finds it and
            // closes it.
            _activeMenus[button] = contextMenu;
            contextMenu.IsOpen = true;

            // Marks Click handled so it does not keep routing to parent elements.
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Lazily yields one new item for each Misc.MenuItem, copying its values. The shared
        /// commandParameter wins when it is not null; when it is null, the item's own parameter is
        /// kept. Because it is an iterator, each menu that enumerates it gets its own clones. Items
        /// of any other type are passed through unchanged.
        /// </summary>
        private static IEnumerable CloneMenuItems(IEnumerable sourceItems, object commandParameter)
        {
            foreach (var item in sourceItems)
            {
                if (item is Misc.MenuItem original)
                {
                    var clone = new Misc.MenuItem
                    {
                        Header = original.Header,
                        Command = original.Command,
                        CommandParameter = commandParameter ?? original.CommandParameter,
                        Icon = original.Icon,
                        ExtraItems = original.ExtraItems,
                        IsCombined = original.IsCombined,
                        CombinedItems = original.CombinedItems,
                        RequiredTierBadge = original.RequiredTierBadge
                    };
                    // IsSeparator, IsAccent and IsChecked are bound one-way to the original item
                    // rather than copied, so changes to the original show in an open menu.
                    clone.SetBinding(ContextMenuExtension.IsSeparatorProperty, new Binding
                    {
                        Source = original,
                        Path = new PropertyPath(ContextMenuExtension.IsSeparatorProperty),
                        Mode = BindingMode.OneWay
                    });
                    clone.SetBinding(ContextMenuExtension.IsAccentProperty, new Binding
                    {
                        Source = original,
                        Path = new PropertyPath(ContextMenuExtension.IsAccentProperty),
                        Mode = BindingMode.OneWay
                    });
                    clone.SetBinding(MenuItem.IsCheckedProperty, new Binding
                    {
                        Source = original,
                        Path = new PropertyPath(MenuItem.IsCheckedProperty),
                        Mode = BindingMode.OneWay
                    });

                    yield return clone;
                }
                else
                {
                    yield return item;
                }
            }
        }

        private static void CleanupMenu(ContextMenu menu)
        {
            if (menu is null) return;

            // Taken before ItemsSource is cleared, which empties Items.
            var items = menu.Items.OfType<Misc.MenuItem>().ToList();
            // Detaches the button and the item list so the discarded menu no longer refers to
            // either.
            menu.PlacementTarget = null;
            menu.ItemsSource = null;

            // Clear command references
            if (menu.Items != null)
            {
                // Clears the command and parameter on each clone taken from the menu before its
                // items were emptied.
                foreach (var item in items)
                {
                    item.Command = null;
                    item.CommandParameter = null;
                }
            }
        }


        #endregion
        /// <summary>
        /// When non-null, this value replaces the CommandParameter of every cloned Misc.MenuItem,
        /// so one items source can serve several buttons with different parameters.
        /// </summary>
        public static readonly DependencyProperty ContextMenuItemCommandPropertyProperty =
            DependencyProperty.RegisterAttached("ContextMenuItemCommandProperty", typeof(object), typeof(ButtonExtensions), new PropertyMetadata(null));
        public static void SetContextMenuItemCommandProperty(DependencyObject element, object value) => element.SetValue(ContextMenuItemCommandPropertyProperty, value);
        public static object GetContextMenuItemCommandProperty(DependencyObject element) => element.GetValue(ContextMenuItemCommandPropertyProperty);

        public static readonly DependencyProperty IsToggleButtonProperty =
            DependencyProperty.RegisterAttached("IsToggleButton", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false, IsToogleButtonChangedCallback));
        public static void SetIsToggleButton(DependencyObject element, bool value) => element.SetValue(IsToggleButtonProperty, value);
        public static bool GetIsToggleButton(DependencyObject element) => (bool)element.GetValue(IsToggleButtonProperty);


        public static readonly DependencyProperty IsExpanderButtonProperty =
      DependencyProperty.RegisterAttached("IsExpanderButton", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false, IsExpanderButtonChangedCallback));
        public static void SetIsExpanderButton(DependencyObject element, bool value) => element.SetValue(IsExpanderButtonProperty, value);
        public static bool GetIsExpanderButton(DependencyObject element) => (bool)element.GetValue(IsExpanderButtonProperty);
        /// <summary>
        /// True adds the one click handler and false removes it, however often the property
        /// changes.
        /// </summary>
        private static void IsExpanderButtonChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Button sender)
                return;         

            sender.Click -= ExpanderButton_Click;
            if ((bool)e.NewValue)
                sender.Click += ExpanderButton_Click;
        }

        /// <summary>
        /// Asks Misc.GuiUtils.FindParent for an Expander above the clicked element and flips its
        /// IsExpanded; if it returns null, the click does nothing.
        /// </summary>
        private static void ExpanderButton_Click(object o, RoutedEventArgs eventArgs)
        {
            var expander = Misc.GuiUtils.FindParent<Expander>((DependencyObject)o);
            if(expander is not null)
            {
                expander.IsExpanded = !expander.IsExpanded;
            }
        }

        public static readonly DependencyProperty IsBorderlessProperty =
          DependencyProperty.RegisterAttached("IsBorderless", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static void SetIsBorderless(DependencyObject element, bool value) => element.SetValue(IsBorderlessProperty, value);
        public static bool GetIsBorderless(DependencyObject element) => (bool)element.GetValue(IsBorderlessProperty);


        /// <summary>
        /// A check state attached by these extensions, flipped by ToggleButton_Click.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
      DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static void SetIsChecked(DependencyObject element, bool value) => element.SetValue(IsCheckedProperty, value);
        public static bool GetIsChecked(DependencyObject element) => (bool)element.GetValue(IsCheckedProperty);

        /// <summary>
        /// Like the expander case, true adds the one click handler and false removes it.
        /// </summary>
        private static void IsToogleButtonChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Button sender)
                return;

            sender.Click -= ToggleButton_Click;
            if ((bool)e.NewValue)
                sender.Click += ToggleButton_Click;
        }

        /// <summary>
        /// Flips the attached IsChecked value on every click while IsToggleButton is true.
        /// </summary>
        private static void ToggleButton_Click(object o, RoutedEventArgs eventArgs)
        {
            var sender = (Button)o;
            // update IsChecked property
            sender.SetCurrentValue(IsCheckedProperty, !GetIsChecked(sender));

            // update source if regualar button is bound               
            var bindingExpression = sender.GetBindingExpression(IsCheckedProperty);
            // Pushes the flipped value to the bound source immediately, without waiting for the
            // binding's update trigger.
            bindingExpression?.UpdateSource();
        }
        public static readonly DependencyProperty HighlightBaseColorProperty =
           DependencyProperty.RegisterAttached("HighlightBaseColor", typeof(Brush), typeof(ButtonExtensions), new PropertyMetadata(null));
        public static void SetHighlightBaseColor(DependencyObject element, Brush value) => element.SetValue(HighlightBaseColorProperty, value);
        public static Brush GetHighlightBaseColor(DependencyObject element) => (Brush)element.GetValue(HighlightBaseColorProperty);


        public static readonly DependencyProperty HighlightProperty =
                  DependencyProperty.RegisterAttached("Highlight", typeof(double), typeof(ButtonExtensions), new PropertyMetadata(0d));
        public static void SetHighlight(DependencyObject element, double value) => element.SetValue(HighlightProperty, value);
        public static double GetHighlight(DependencyObject element) => (double)element.GetValue(HighlightProperty);

        public static void SetImage(DependencyObject element, object value) => element.SetValue(ImageProperty, value);
        public static object GetImage(DependencyObject element) => element.GetValue(ImageProperty);

        /// <summary>
        /// Set by the PopupDialog and ContextMenuItemsSource callbacks whenever either property is
        /// set or cleared.
        /// </summary>
        public static readonly DependencyProperty DropdownArrowProperty =
          DependencyProperty.RegisterAttached("DropdownArrow", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static void SetDropdownArrow(DependencyObject element, bool value) => element.SetValue(DropdownArrowProperty, value);
        public static bool GetDropdownArrow(DependencyObject element) => (bool)element.GetValue(DropdownArrowProperty);

        public static readonly DependencyProperty IsNonFlatProperty =
                     DependencyProperty.RegisterAttached("IsNonFlat", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static void SetIsNonFlat(DependencyObject element, bool value) => element.SetValue(IsNonFlatProperty, value);
        public static bool GetIsNonFlat(DependencyObject element) => (bool)element.GetValue(IsNonFlatProperty);

        public static readonly DependencyProperty CustomContentProperty =
             DependencyProperty.RegisterAttached("CustomContent", typeof(bool), typeof(ButtonExtensions), new PropertyMetadata(false));
        public static void SetCustomContent(DependencyObject element, bool value) => element.SetValue(CustomContentProperty, value);
        public static bool GetCustomContent(DependencyObject element) => (bool)element.GetValue(CustomContentProperty);

        /// <summary>
        /// The real icon and content of each button with a swap still waiting, with the number of
        /// waiting swaps, so overlapping swaps restore the real one and only the last restores it.
        /// </summary>
        private static readonly Dictionary<Button, (object Original, int Pending)> _iconSwaps = new();
        /// <summary>
        /// Uses the same bookkeeping as the icon swaps, kept in its own dictionary so icon and
        /// content swaps on one button are counted separately.
        /// </summary>
        private static readonly Dictionary<Button, (object Original, int Pending)> _contentSwaps = new();

        /// <summary>
        /// Shows a named FlatIcon, optionally tinted, for durationMs, then puts back the real
        /// image. The width is pinned meanwhile so the new icon can't resize the button. For
        /// example, swap A at 0 ms stores the real icon with count 1, and swap B at 500 ms reuses
        /// that stored icon, making count 2. At 1000 ms A sees 2 and drops the count to 1. At 1500
        /// ms B sees 1, removes the entry, and restores the real icon and width.
        /// </summary>
        public static async Task TemporarilyChangeIconAsync(Button button, string temporaryIconName, string hexColor = null, int durationMs = 1000, int iconSize = 16)
        {
            // During an earlier swap, GetImage would return the temporary icon, so the stored
            // original is used instead.
            var originalIcon = _iconSwaps.TryGetValue(button, out var swap) ? swap.Original : GetImage(button);

            // Pins the current rendered width; only the last swap to finish releases it.
            button.Width = button.ActualWidth;

            // Set temporary icon
            var icon = Controls.FlatIcon.Get(temporaryIconName);
            icon.Width = iconSize;
            icon.Height = iconSize;

            if (!string.IsNullOrEmpty(hexColor))
            {
                // A hex text that ConvertFromString can't parse throws here, after the width is
                // pinned but before the swap is counted.
                var color = (Color)ColorConverter.ConvertFromString(hexColor);
                icon.Color = new SolidColorBrush(color);
            }

            SetImage(button, icon);
            // When no entry existed, swap holds its default value, so Pending + 1 gives 1.
            _iconSwaps[button] = (originalIcon, swap.Pending + 1);

            // Wait
            await Task.Delay(durationMs);

            // Reread after the delay because other swaps may have changed the count in the
            // meantime.
            swap = _iconSwaps[button];
            if (swap.Pending > 1)
            {
                _iconSwaps[button] = (originalIcon, swap.Pending - 1);
                return;
            }
            _iconSwaps.Remove(button);

            // Restore original icon
            SetImage(button, originalIcon);
            // Setting UnsetValue clears the local width, so the width again comes from the style
            // or layout rather than the pinned number.
            button.SetValue(FrameworkElement.WidthProperty, DependencyProperty.UnsetValue);
        }

        /// <summary>
        /// Uses the same counting as the icon swap, but the count and restore sit in finally, so
        /// they still run if the wait throws. Null throws at once, before any state changes.
        /// </summary>
        public static async Task TemporarilyChangeContentAsync(Button button, object temporaryContent, int durationMs = 1000, bool preserveWidth = true)
        {
            if (button is null)
                throw new ArgumentNullException(nameof(button));

            // As with icons, an overlapping swap takes the stored original, because Content now
            // holds the temporary value.
            var originalContent = _contentSwaps.TryGetValue(button, out var swap) ? swap.Original : button.Content;
            // The swap is counted before the content changes, so the finally block always finds an
            // entry for this button.
            _contentSwaps[button] = (originalContent, swap.Pending + 1);

            if (preserveWidth)
            {
                button.Width = button.ActualWidth;
            }

            // Set temporary content
            button.Content = temporaryContent;

            try
            {
                // Wait for duration
                await Task.Delay(durationMs);
            }
            finally
            {
                // Reread because swaps that started during the delay have raised the count.
                swap = _contentSwaps[button];
                if (swap.Pending > 1)
                {
                    _contentSwaps[button] = (originalContent, swap.Pending - 1);
                }
                else
                {
                    _contentSwaps.Remove(button);

                    // Restore original content
                    button.Content = originalContent;

                    // Each call checks its own preserveWidth, so the width is released only if the
                    // last call to finish asked to preserve it.
                    if (preserveWidth)
                    {
                        button.SetValue(FrameworkElement.WidthProperty, DependencyProperty.UnsetValue);
                    }
                }
            }
        }
    }
}
