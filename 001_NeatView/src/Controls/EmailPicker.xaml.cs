/*
 * A WPF email entry control that turns typed or bound text into address pills placed before a text
 * editor in a wrap panel. Text comes in two ways. The two-way Emails property is parsed by
 * LoadFromEmailsString. The editor commits text through AddEmail on a separator key, Enter, Tab,
 * focus loss or a picked suggestion. Every change to _items is followed by RebuildPills and then
 * SyncEmailsProperty, which writes only the regex-valid entries back to Emails and SelectedEmails;
 * a flag stops that write from being parsed again. Invalid entries stay in _items and are drawn as
 * underlined text, while a popup lists Suggestions matching the editor text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using NeatView.Extent;

namespace NeatView.Controls;

public partial class EmailPicker : UserControl
{
    private static readonly char[] Separators = { ',', ';', ' ', '\t', '\r', '\n' };
    private static readonly Regex EmailRegex = new("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$", RegexOptions.Compiled);
    /// <summary>
    /// GetAvatarBrushKey picks one of these resource keys by hashing the address.
    /// </summary>
    private static readonly string[] AvatarBrushKeys =
    {
        "BlueBrush", "GreenBrush", "VioletBrush", "OrangeBrush", "AmberBrush", "RedBrush"
    };

    /// <summary>
    /// Two-way by default; the change callback re-parses the whole string unless the control itself
    /// is writing it.
    /// </summary>
    public static readonly DependencyProperty EmailsProperty =
        DependencyProperty.Register(nameof(Emails), typeof(string), typeof(EmailPicker),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnEmailsChanged));

    /// <summary>
    /// The default list object is shared by every instance until each instance's first sync
    /// replaces it.
    /// </summary>
    private static readonly DependencyPropertyKey SelectedEmailsKey =
        DependencyProperty.RegisterReadOnly(nameof(SelectedEmails), typeof(IReadOnlyList<string>), typeof(EmailPicker),
            new PropertyMetadata(new List<string>()));

    public static readonly DependencyProperty SelectedEmailsProperty = SelectedEmailsKey.DependencyProperty;

    /// <summary>
    /// Only string items are considered when filtering; other item types are skipped.
    /// </summary>
    public static readonly DependencyProperty SuggestionsProperty =
        DependencyProperty.Register(nameof(Suggestions), typeof(IEnumerable), typeof(EmailPicker),
            new PropertyMetadata(null));

    public static readonly DependencyProperty PlaceholderProperty =
        DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(EmailPicker),
            new PropertyMetadata("Add email…", OnPlaceholderChanged));

    /// <summary>
    /// When false, entries that differ only in case are dropped on add and hidden from suggestions.
    /// </summary>
    public static readonly DependencyProperty AllowDuplicatesProperty =
        DependencyProperty.Register(nameof(AllowDuplicates), typeof(bool), typeof(EmailPicker),
            new PropertyMetadata(false));

    /// <summary>
    /// Values below 1 are treated as 1 when suggestions are taken.
    /// </summary>
    public static readonly DependencyProperty MaxSuggestionsProperty =
        DependencyProperty.Register(nameof(MaxSuggestions), typeof(int), typeof(EmailPicker),
            new PropertyMetadata(8));

    /// <summary>
    /// Holds every entry in insertion order, invalid ones included; pills are drawn from this list,
    /// while Emails exposes only the valid ones.
    /// </summary>
    private readonly List<string> _items = new();
    /// <summary>
    /// True only while SyncEmailsProperty writes Emails, so OnEmailsChanged does not reload the
    /// control's own output.
    /// </summary>
    private bool _suppressEmailsSync;

    public EmailPicker()
    {
        InitializeComponent();

        // Handlers are attached after InitializeComponent because the PART_ elements exist only
        // from then on.
        PART_Editor.TextChanged += OnEditorTextChanged;
        PART_Editor.PreviewKeyDown += OnEditorPreviewKeyDown;
        PART_Editor.PreviewTextInput += OnEditorPreviewTextInput;
        PART_Editor.LostKeyboardFocus += OnEditorLostKeyboardFocus;

        RootBorder.PreviewMouseLeftButtonDown += OnRootBorderClicked;
        PART_SuggestionList.PreviewMouseLeftButtonUp += OnSuggestionClicked;

        // The placeholder callback does not fire for the default value, so the watermark is set
        // once here.
        UpdateWatermark();
    }

    public string Emails
    {
        get => (string)GetValue(EmailsProperty);
        set => SetValue(EmailsProperty, value);
    }

    public IReadOnlyList<string> SelectedEmails
    {
        get => (IReadOnlyList<string>)GetValue(SelectedEmailsProperty);
        private set => SetValue(SelectedEmailsKey, value);
    }

    public IEnumerable Suggestions
    {
        get => (IEnumerable)GetValue(SuggestionsProperty);
        set => SetValue(SuggestionsProperty, value);
    }

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    public bool AllowDuplicates
    {
        get => (bool)GetValue(AllowDuplicatesProperty);
        set => SetValue(AllowDuplicatesProperty, value);
    }

    public int MaxSuggestions
    {
        get => (int)GetValue(MaxSuggestionsProperty);
        set => SetValue(MaxSuggestionsProperty, value);
    }

    private static void OnEmailsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var picker = (EmailPicker)d;
        if (picker._suppressEmailsSync) return;
        picker.LoadFromEmailsString((string)e.NewValue);
    }

    private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((EmailPicker)d).UpdateWatermark();
    }

    private void OnRootBorderClicked(object sender, MouseButtonEventArgs e)
    {
        // Clicks inside the editor keep their default handling; clicks elsewhere on the border
        // focus the editor and put the caret at the end.
        if (IsDescendantOf(e.OriginalSource as DependencyObject, PART_Editor)) return;
        PART_Editor.Focus();
        PART_Editor.CaretIndex = PART_Editor.Text.Length;
        e.Handled = true;
    }

    private void OnEditorTextChanged(object sender, TextChangedEventArgs e)
    {
        RefreshSuggestions();
    }

    private void OnEditorPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // A single typed separator commits the editor, and it is swallowed even when the editor is
        // empty, so it never appears in the text.
        if (e.Text.Length == 1 && !(Array.IndexOf(Separators, e.Text[0]) < 0))
        {
            if (!string.IsNullOrWhiteSpace(PART_Editor.Text)) CommitTypedText();
            e.Handled = true;
        }
    }

    private void OnEditorPreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Return:
                ConfirmCurrent();
                e.Handled = true;
                break;

            // A highlighted suggestion wins over typed text. Otherwise Tab is consumed only when
            // every typed part was valid, so a commit containing an invalid entry still lets focus
            // move on.
            case Key.Tab:
                // An empty editor lets Tab move focus along.
                if (PART_Popup.IsOpen && PART_SuggestionList.SelectedItem is SuggestionEntry activeTabSuggestion)
                {
                    AddEmail(activeTabSuggestion.Email);
                    PART_Editor.Clear();
                    ClosePopup();
                    e.Handled = true;
                }
                else if (!string.IsNullOrWhiteSpace(PART_Editor.Text))
                {
                    e.Handled = CommitTypedText();
                }
                break;

            case Key.Down:
                // RefreshSuggestions preselects index 0, so the first Down after opening lands on
                // index 1; with a single match it wraps back to 0.
                if (!PART_Popup.IsOpen) RefreshSuggestions();
                MoveSuggestionSelection(1);
                e.Handled = true;
                break;

            case Key.Up:
                // Has no effect while the popup is closed, because MoveSuggestionSelection returns
                // early.
                MoveSuggestionSelection(-1);
                e.Handled = true;
                break;

            case Key.Escape:
                ClosePopup();
                e.Handled = true;
                break;

            case Key.Back:
                // Backspace in an empty editor removes the last entry, whether valid or not;
                // otherwise it edits the text normally.
                if (PART_Editor.Text.Length == 0 && _items.Count > 0)
                {
                    RemoveEmail(_items[_items.Count - 1]);
                    e.Handled = true;
                }
                break;
        }
    }

    private void OnEditorLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Focus moving into the popup keeps the typed text and the list, so a click on a
        // suggestion can still be handled.
        if (IsWithinPopup(e.NewFocus as DependencyObject)) return;
        if (!string.IsNullOrWhiteSpace(PART_Editor.Text)) CommitTypedText();
        ClosePopup();
    }

    private void OnSuggestionClicked(object sender, MouseButtonEventArgs e)
    {
        // ContainerFromElement climbs from the clicked element to its ListBoxItem; clicks on empty
        // list space give null and are ignored.
        var item = ItemsControl.ContainerFromElement(PART_SuggestionList, e.OriginalSource as DependencyObject)
            as ListBoxItem;
        if (item?.DataContext is SuggestionEntry suggestion)
        {
            AddEmail(suggestion.Email);
            PART_Editor.Clear();
            ClosePopup();
            // Focus goes back to the editor because clicking the list took it away.
            PART_Editor.Focus();
        }
    }

    private void ConfirmCurrent()
    {
        // The list is preselected at index 0, so Enter with an open popup adds the first match
        // rather than the raw typed text.
        if (PART_Popup.IsOpen && PART_SuggestionList.SelectedItem is SuggestionEntry suggestion)
        {
            AddEmail(suggestion.Email);
            PART_Editor.Clear();
            ClosePopup();
        }
        else if (!string.IsNullOrWhiteSpace(PART_Editor.Text))
        {
            CommitTypedText();
        }
    }

    /// <summary>Splits the editor text at separators and confirms every entry.</summary>
    private bool CommitTypedText()
    {
        var parts = PART_Editor.Text.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        var allValid = true;
        foreach (var part in parts)
        {
            if (!IsValidEmail(part)) allValid = false;
            AddEmail(part);
        }
        PART_Editor.Clear();
        ClosePopup();
        return allValid;
    }

    private void AddEmail(string email)
    {
        email = (email ?? string.Empty).Trim();
        if (email.Length == 0) return;
        if (!AllowDuplicates && _items.Any(x => string.Equals(x, email, StringComparison.OrdinalIgnoreCase))) return;
        _items.Add(email);
        // Each successful add redraws every pill and resyncs both public properties.
        RebuildPills();
        SyncEmailsProperty();
    }

    private void RemoveEmail(string email)
    {
        // List.Remove drops only the first exact, case-sensitive occurrence of the string.
        _items.Remove(email);
        RebuildPills();
        SyncEmailsProperty();
        PART_Editor.Focus();
    }

    private void LoadFromEmailsString(string value)
    {
        // Null or whitespace input clears all entries; otherwise the same trim and duplicate rules
        // as AddEmail apply, with a single redraw at the end.
        _items.Clear();
        if (!string.IsNullOrWhiteSpace(value))
        {
            var parts = value.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                var email = part.Trim();
                if (email.Length == 0)
                {
                    continue;
                }
                if (!AllowDuplicates && _items.Any(x => string.Equals(x, email, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                _items.Add(email);
            }
        }
        RebuildPills();
        SyncEmailsProperty();
    }

    private void SyncEmailsProperty()
    {
        // Only valid entries are part of the result, so consumers never see a half-typed address.
        var valid = _items.Where(IsValidEmail).ToList();
        // The flag covers both writes so that OnEmailsChanged returns at once for this nested
        // change.
        _suppressEmailsSync = true;
        Emails = string.Join("; ", valid);
        // A new list is assigned each time, so bindings on SelectedEmails see a changed value.
        SelectedEmails = valid;
        _suppressEmailsSync = false;
    }

    private void RebuildPills()
    {
        // Returns without drawing while the wrap panel is not available.
        if (PART_WrapPanel == null) return;
        // Remove every pill (position-independent), keep the editor in place.
        for (var i = PART_WrapPanel.Children.Count - 1; i >= 0; i--)
        {
            if (!ReferenceEquals(PART_WrapPanel.Children[i], PART_Editor)) PART_WrapPanel.Children.RemoveAt(i);
        }
        // Insert right before the editor so pills precede it.
        var index = PART_WrapPanel.Children.IndexOf(PART_Editor);
        foreach (var item in _items)
        {
            // Pills end up in the same order as _items, all placed before the editor.
            PART_WrapPanel.Children.Insert(index++, CreatePill(item));
        }
        // The watermark depends on the entry count, so it is refreshed after every redraw.
        UpdateWatermark();
    }

    private FrameworkElement CreatePill(string email)
    {
        // Valid addresses become removable pills; invalid ones become plain underlined text.
        return IsValidEmail(email) ? CreateValidPill(email) : CreateInvalidEntry(email);
    }

    private FrameworkElement CreateValidPill(string email)
    {
        var pill = new Border
        {
            CornerRadius = new CornerRadius(11),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(3, 2, 4, 2),
            Margin = new Thickness(2),
            VerticalAlignment = VerticalAlignment.Center,
            SnapsToDevicePixels = true,
            Tag = "PillPart"
        };
        // Resource references are resolved dynamically, so the pill colors follow changes to those
        // resources.
        pill.SetResourceReference(Control.BackgroundProperty, "Highlight20Brush");
        pill.SetResourceReference(Control.BorderBrushProperty, "Highlight40Brush");

        var content = new StackPanel { Orientation = Orientation.Horizontal, Tag = "PillPart" };
        content.Children.Add(CreateAvatar(email));
        content.Children.Add(new TextBlock
        {
            Text = email,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 4, 0),
            FontSize = 13,
            Tag = "PillPart"
        });
        content.Children.Add(CreateRemoveButton(email));
        pill.Child = content;
        return pill;
    }

    private FrameworkElement CreateInvalidEntry(string email)
    {
        // Flat remnant: red dashed underline, no fill and no remove button.
        var entry = new TextBlock
        {
            Text = email,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 13,
            Margin = new Thickness(5, 2, 5, 2),
            Padding = new Thickness(0, 0, 0, 3),
            TextDecorations = CreateRedDashedUnderline(),
            ToolTip = "Not a valid email address - it won't be included in the result"
        };
        entry.SetResourceReference(TextBlock.ForegroundProperty, "ForegroundBrush");
        return entry;
    }

    private TextDecorationCollection CreateRedDashedUnderline()
    {
        // Falls back to plain red when no RedBrush resource is found; freezing makes the pen
        // unmodifiable.
        var pen = new Pen(TryFindResource("RedBrush") as Brush ?? Brushes.Red, 1.6)
        {
            DashStyle = DashStyles.Dash
        };
        pen.Freeze();
        return new TextDecorationCollection
        {
            new TextDecoration
            {
                Location = TextDecorationLocation.Underline,
                Pen = pen,
                PenThicknessUnit = TextDecorationUnit.Pixel,
                PenOffset = 2,
                PenOffsetUnit = TextDecorationUnit.Pixel
            }
        };
    }

    private FrameworkElement CreateAvatar(string email)
    {
        var avatar = new Border
        {
            Width = 20,
            Height = 20,
            CornerRadius = new CornerRadius(10),
            VerticalAlignment = VerticalAlignment.Center,
            Tag = "PillPart"
        };
        avatar.SetResourceReference(Control.BackgroundProperty, GetAvatarBrushKey(email));
        avatar.Child = new TextBlock
        {
            Text = GetInitial(email),
            Foreground = Brushes.White,
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Tag = "PillPart"
        };
        return avatar;
    }

    private FrameworkElement CreateRemoveButton(string email)
    {
        var glyph = new TextBlock
        {
            Text = "\u2715", // ✕
            FontSize = 10,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Tag = "PillPart"
        };
        glyph.SetResourceReference(TextBlock.ForegroundProperty, "Foreground60Brush");

        var button = new Border
        {
            Width = 18,
            Height = 18,
            CornerRadius = new CornerRadius(9),
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = Cursors.Hand,
            Child = glyph,
            Tag = "PillPart"
        };
        // Hover swaps in a highlight background and full-strength glyph color, and MouseLeave
        // restores both.
        button.MouseEnter += (s, e) =>
        {
            button.SetResourceReference(Control.BackgroundProperty, "Highlight40Brush");
            glyph.SetResourceReference(TextBlock.ForegroundProperty, "ForegroundBrush");
        };
        button.MouseLeave += (s, e) =>
        {
            button.Background = Brushes.Transparent;
            glyph.SetResourceReference(TextBlock.ForegroundProperty, "Foreground60Brush");
        };
        // The lambda captures this pill's address, so a click removes that entry; marking the
        // event handled keeps it from reaching other handlers.
        button.MouseLeftButtonUp += (s, e) =>
        {
            e.Handled = true;
            RemoveEmail(email);
        };
        return button;
    }

    private void RefreshSuggestions()
    {
        // An empty trimmed query or a null Suggestions list closes the popup.
        var query = PART_Editor.Text.Trim();
        if (query.Length == 0 || Suggestions == null)
        {
            ClosePopup();
            return;
        }

        var matches = Suggestions.OfType<string>()
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Where(s => s.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
            .Where(s => AllowDuplicates || !_items.Any(x => string.Equals(x, s, StringComparison.OrdinalIgnoreCase)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(Math.Max(1, MaxSuggestions))
            .Select(s => new SuggestionEntry
            {
                Email = s,
                Initial = GetInitial(s),
                AvatarBrush = ResolveAvatarBrush(s)
            })
            .ToList();

        if (matches.Count == 0)
        {
            ClosePopup();
            return;
        }

        PART_SuggestionList.ItemsSource = matches;
        // Preselecting the first match lets Enter and Tab take it directly.
        PART_SuggestionList.SelectedIndex = 0;
        PART_Popup.IsOpen = true;
    }

    private void MoveSuggestionSelection(int delta)
    {
        var count = PART_SuggestionList.Items.Count;
        if (!PART_Popup.IsOpen || count == 0) return;
        var index = PART_SuggestionList.SelectedIndex + delta;
        // Selection wraps around: with 3 items, Up from index 0 goes to 2 and Down from 2 goes to
        // 0.
        if (index < 0) index = count - 1;
        else if (index >= count) index = 0;
        PART_SuggestionList.SelectedIndex = index;
        PART_SuggestionList.ScrollIntoView(PART_SuggestionList.SelectedItem);
    }

    private void ClosePopup()
    {
        PART_Popup.IsOpen = false;
    }

    private bool IsWithinPopup(DependencyObject node)
    {
        // The list is checked as well as the popup, so focus landing on a list item counts as
        // staying inside.
        return IsDescendantOf(node, PART_Popup) || IsDescendantOf(node, PART_SuggestionList);
    }

    private static bool IsDescendantOf(DependencyObject node, DependencyObject ancestor)
    {
        while (node != null)
        {
            if (ReferenceEquals(node, ancestor)) return true;
            // Visual nodes climb by visual parent and other nodes by logical parent; reaching null
            // ends the walk with false.
            node = node is Visual || node is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(node)
                : LogicalTreeHelper.GetParent(node);
        }
        return false;
    }

    private void UpdateWatermark()
    {
        // Suppressed while pills carry the content.
        Watermark.SetText(PART_Editor, _items.Count == 0 ? Placeholder ?? string.Empty : string.Empty);
    }

    private static bool IsValidEmail(string email)
    {
        return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
    }

    private static string GetInitial(string email)
    {
        return string.IsNullOrEmpty(email) ? "?" : char.ToUpperInvariant(email[0]).ToString();
    }

    private static string GetAvatarBrushKey(string email)
    {
        // String hashes in .NET can differ between process runs, so a color is stable within one
        // run; the index is the hash modulo the 6 keys.
        var index = Math.Abs((email ?? string.Empty).ToLowerInvariant().GetHashCode());
        return AvatarBrushKeys[index % AvatarBrushKeys.Length];
    }

    private Brush ResolveAvatarBrush(string email)
    {
        // Suggestion rows get a resolved brush object rather than a resource reference, with gray
        // as the fallback when the key is missing.
        return TryFindResource(GetAvatarBrushKey(email)) as Brush ?? Brushes.Gray;
    }

    /// <summary>
    /// Data items for the suggestion list, built fresh on each refresh; the click, Tab and Enter
    /// handlers recognize selections by this type.
    /// </summary>
    private sealed class SuggestionEntry
    {
        public string Email { get; set; }
        public string Initial { get; set; }
        public Brush AvatarBrush { get; set; }
    }
}
