using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NeatView.Controls
{
    /// <summary>
    /// Represents a control for capturing and displaying user-entered keyboard shortcuts or hotkeys in a
    /// formatted string.
    /// </summary>
    /// <remarks>HotkeyBox is a specialized read-only TextBox that displays captured key combinations as user-friendly
    /// shortcut strings, such as 'Ctrl+A' or 'Shift+Win+S'. It intercepts keyboard input at the PreviewKeyDown stage to
    /// format and show the pressed key sequence, making it suitable for applications that require users to configure or
    /// assign hotkeys. The control can be configured to require at least one modifier key and to allow clearing the
    /// current hotkey with the Escape key; Backspace or Delete without modifiers always clear it. Standard key
    /// combinations such as Return, Tab, and left/right modifier keys are ignored or handled specially to ensure
    /// predictable behavior. This control is appropriate for use wherever users need to specify keyboard shortcuts,
    /// such as in settings panels or hotkey configuration dialogs.</remarks>
    public class HotkeyBox : TextBox
    {
        static HotkeyBox()
        {
            // Overriding the style key makes the control look for its own default style in the
            // theme instead of reusing the TextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HotkeyBox), new FrameworkPropertyMetadata(typeof(HotkeyBox)));
        }

        public HotkeyBox()
        {
            // 通常の入力は抑止して、キーイベントから組み立てる
            IsReadOnly = true;
            // Without this a blinking caret would show inside the read-only box while it has
            // focus.
            IsReadOnlyCaretVisible = false;
        }

        public static readonly DependencyProperty RequireModifierProperty =
            DependencyProperty.Register(nameof(RequireModifier), typeof(Boolean), typeof(HotkeyBox), new PropertyMetadata(false));

        public Boolean RequireModifier
        {
            get => (Boolean)GetValue(RequireModifierProperty);
            set => SetValue(RequireModifierProperty, value);
        }

        public static readonly DependencyProperty AllowClearProperty =
            DependencyProperty.Register(nameof(AllowClear), typeof(Boolean), typeof(HotkeyBox), new PropertyMetadata(true));

        public Boolean AllowClear
        {
            get => (Boolean)GetValue(AllowClearProperty);
            set => SetValue(AllowClearProperty, value);
        }

        /// <summary>
        /// The key stays private, so only this class can assign Keys; outside code can read or bind
        /// to it but not set it.
        /// </summary>
        static readonly DependencyPropertyKey KeysPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Keys), typeof(IReadOnlyList<String>), typeof(HotkeyBox), null);

        public static readonly DependencyProperty KeysProperty = KeysPropertyKey.DependencyProperty;

        public IReadOnlyList<String> Keys
        {
            get => (IReadOnlyList<String>)GetValue(KeysProperty);
            private set => SetValue(KeysPropertyKey, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Keys is rebuilt on every text change, including clears and direct assignments to
            // Text.
            UpdateKeys();
        }

        private void UpdateKeys()
        {
            var text = Text;

            if (String.IsNullOrEmpty(text))
            {
                // Empty text gives null, not an empty list.
                Keys = null;
            }
            else
            {
                // Each separator becomes its own entry, e.g. "Ctrl+A" gives ["Ctrl", "+", "A"]; n
                // words need 2n-1 slots.
                var word = text.Split('+');
                var keys = new List<String>(word.Length * 2 - 1);
                for (var i = 0; i < word.Length; i++)
                {
                    if (i > 0) keys.Add("+");
                    keys.Add(word[i].Trim());
                }
                Keys = keys;
            }
        }

        private static readonly HashSet<Key> _ignoredKeys = new HashSet<Key>
        {
            Key.LeftCtrl, Key.RightCtrl,
            Key.LeftShift, Key.RightShift,
            Key.LeftAlt, Key.RightAlt,
            Key.LWin, Key.RWin,
            Key.Tab,
            Key.Capital, // CapsLock
            Key.NumLock,
            Key.Snapshot, // PrintScreen
            Key.Pause
        };

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Handled is set before any early return, so ignored and rejected keys are swallowed
            // as well.
            e.Handled = true;

            var modifiers = Keyboard.Modifiers;
            // While Alt is held the real key arrives as Key.System with the actual key in
            // SystemKey, e.g. Alt+F.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            // クリア
            switch (key)
            {
                // Escape clears only when AllowClear is true; otherwise it falls through and can
                // be recorded as "Escape".
                case Key.Escape when AllowClear:
                // Backspace or Delete with a modifier is recorded instead, e.g. Ctrl+Backspace.
                case Key.Back when modifiers == ModifierKeys.None:
                case Key.Delete when modifiers == ModifierKeys.None:
                    Text = String.Empty;
                    return;

                // Enter always moves focus onward and is never recorded, even with modifiers held.
                case Key.Return:
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return;
            }

            // Pressing only a modifier leaves the text unchanged; the combination is written when
            // the non-modifier key arrives.
            if (_ignoredKeys.Contains(key)) return;
            // With RequireModifier, a bare key is dropped and the previous shortcut stays.
            if (RequireModifier && modifiers == ModifierKeys.None) return;

            var shortcut = BuildShortcutString(key, modifiers);
            if (!String.IsNullOrEmpty(shortcut)) Text = shortcut;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Blocks text composition, so typed characters never reach the box.
            e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        private static String BuildShortcutString(Key key, ModifierKeys modifiers)
        {
            var parts = new List<String>();

            // Modifiers always appear in the order Ctrl, Alt, Shift, Win, whatever order they were
            // pressed in.
            if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");

            var keyStr = GetKeyString(key);
            if (!String.IsNullOrEmpty(keyStr)) parts.Add(keyStr);

            return String.Join("+", parts);
        }

        /// <summary>
        /// The range checks depend on these Key values being contiguous. Examples: D5 gives "5" by
        /// dropping the leading "D", and NumPad3 gives "Num3" by dropping "NumPad".
        /// </summary>
        private static String GetKeyString(Key key)
        {
            // ファンクションキー
            if (Key.F1 <= key && key <= Key.F24)
                return key.ToString();

            // 数字
            if (Key.D0 <= key && key <= Key.D9)
                return key.ToString().Substring(1);

            // テンキー
            if (Key.NumPad0 <= key && key <= Key.NumPad9)
                return "Num" + key.ToString().Substring(6);

            // keyそのままでいい特殊キー
            switch (key)
            {
                case Key.Up: return "Up";
                case Key.Down: return "Down";
                case Key.Left: return "Left";
                case Key.Right: return "Right";
                case Key.Space: return "Space";
                case Key.Return: return "Enter";
                case Key.Back: return "Backspace";
                case Key.Delete: return "Delete";
                case Key.Insert: return "Insert";
                case Key.Home: return "Home";
                case Key.End: return "End";
                case Key.Prior: return "PageUp";
                case Key.Next: return "PageDown";
                case Key.Tab: return "Tab";
                case Key.Oem1: return ";";
                case Key.Oem2: return "/";
                case Key.Oem3: return "`";
                case Key.Oem4: return "[";
                case Key.Oem6: return "]";
                case Key.Oem102: return "\\";
                case Key.Oem7: return "'";
                case Key.OemComma: return ",";
                case Key.OemPeriod: return ".";
                case Key.OemMinus: return "-";
                case Key.OemPlus: return "=";
                // Any other key uses its enum name, e.g. Key.A gives "A".
                default: return key.ToString();
            }
        }
    }
}
