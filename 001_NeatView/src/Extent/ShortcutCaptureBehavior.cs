/*
 * Turns a TextBox into a read-only field that records a key combination as text. Setting
 * EnableShortcutCapture to true subscribes key, text-input, focus and lifecycle handlers. The
 * PreviewKeyDown handler swallows every key and lets HandleSpecialKeys clear the box or move
 * focus. It then skips bare modifier and lock keys, and otherwise writes the string built by
 * BuildShortcutString. AllowClear, RequireModifier and DisplayFormat are read on each press, so
 * changes apply to the next press. EnsureTextBoxState reapplies read-only and a hand cursor on
 * load, show, layout and focus, and setting the property to false unsubscribes and restores an
 * editable box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NeatView.Extent;

/// <summary>
/// WPF快捷键捕获行为类，负责将普通TextBox改造成用于录制键盘快捷键的输入框。
///
/// ## 功能特点：
/// 1. **快捷键录制**：拦截键盘输入，将按键组合转换为标准快捷键字符串
/// 2. **特殊按键处理**：自动处理修饰键状态，忽略单独的修饰键输入
/// 3. **UI行为优化**：强制只读状态，鼠标悬浮时改变光标
/// 4. **状态管理**：维护焦点状态和视觉反馈
///
/// ## 适用场景：
/// - 键盘快捷键设置界面
/// - 需要禁止直接文本编辑的特殊输入框
/// - 需要将键盘按键转换为特定格式的场景
///
/// ## 使用方法：
/// 在XAML中通过Attached Property启用：
/// &lt;TextBox behaviors:ShortcutCaptureBehavior.EnableShortcutCapture="True"/&gt;
/// </summary>
public static class ShortcutCaptureBehavior
{
    /// <summary>
    /// WPF依赖项属性：是否启用快捷键捕获功能
    /// 数据类型：bool
    /// 默认值：false
    /// 使用方式：在XAML中设置TextBox.behaviors:ShortcutCaptureBehavior.EnableShortcutCapture="True"
    /// </summary>
    public static readonly DependencyProperty EnableShortcutCaptureProperty =
        DependencyProperty.RegisterAttached("EnableShortcutCapture", typeof(bool), typeof(ShortcutCaptureBehavior), new PropertyMetadata(false, OnEnableShortcutCaptureChanged));

    /// <summary>
    /// WPF依赖项属性：获取当前是否启用快捷键捕获
    /// </summary>
    public static bool GetEnableShortcutCapture(DependencyObject obj) => (bool)obj.GetValue(EnableShortcutCaptureProperty);

    /// <summary>
    /// WPF依赖项属性：设置是否启用快捷键捕获
    /// </summary>
    public static void SetEnableShortcutCapture(DependencyObject obj, bool value) => obj.SetValue(EnableShortcutCaptureProperty, value);

    /// <summary>
    /// Keyed by the TextBox itself; the static map holds each enabled box until capture is
    /// switched off or the box is unloaded.
    /// </summary>
    private static readonly Dictionary<TextBox, KeyEventHandler> _eventHandlers = new Dictionary<TextBox, KeyEventHandler>();

    /// <summary>
    /// 当绑定的TextBox的EnableShortcutCapture属性发生变化时触发
    /// 负责添加或移除事件处理器和UI设置
    /// </summary>
    private static void OnEnableShortcutCaptureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Other element types accept the attached value but get no behavior on either path.
        if (d is not TextBox textBox)
            return;

        // WPF calls this only when the value actually changes, and the indexer below overwrites
        // rather than throwing if an entry is already present.
        if ((bool)e.NewValue)
        {
            // 启用快捷键捕获时：
            KeyEventHandler keyDownHandler = TextBox_PreviewKeyDown;
            // Keeping the delegate lets the false path remove the same instance; a fresh
            // method-group delegate for the same static method compares equal, which the else
            // branch below relies on.
            _eventHandlers[textBox] = keyDownHandler;

            textBox.PreviewKeyDown += keyDownHandler;
            textBox.GotFocus += TextBox_GotFocus;
            textBox.LostFocus += TextBox_LostFocus;
            textBox.PreviewTextInput += TextBox_PreviewTextInput;
            // Loaded, IsVisibleChanged and LayoutUpdated all lead to EnsureTextBoxState, so
            // read-only and the hand cursor are reapplied whenever the box is loaded again, shown,
            // or laid out.
            textBox.Loaded += TextBox_Loaded;
            textBox.IsVisibleChanged += TextBox_IsVisibleChanged;
            textBox.LayoutUpdated += TextBox_LayoutUpdated;
            // Unloaded only drops the map entry; the other subscriptions stay in place.
            textBox.Unloaded += TextBox_Unloaded;

            // Applied immediately because the box may already be loaded when the property is set,
            // in which case Loaded will not be raised for it again.
            EnsureTextBoxState(textBox);
        }
        else
        {
            // 禁用快捷键捕获时：
            if (_eventHandlers.TryGetValue(textBox, out var handler))
            {
                // Removing the delegate and the entry together keeps the map holding only boxes
                // whose capture is still on.
                textBox.PreviewKeyDown -= handler;
                _eventHandlers.Remove(textBox);
            }
            else
            {
                // An unloaded box has left the map but still holds its handler.
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }

            // These handlers are static method groups, so -= removes the matching subscription;
            // removing one that was never added does nothing.
            textBox.GotFocus -= TextBox_GotFocus;
            textBox.LostFocus -= TextBox_LostFocus;
            textBox.PreviewTextInput -= TextBox_PreviewTextInput;
            textBox.Loaded -= TextBox_Loaded;
            textBox.IsVisibleChanged -= TextBox_IsVisibleChanged;
            textBox.LayoutUpdated -= TextBox_LayoutUpdated;
            textBox.Unloaded -= TextBox_Unloaded;

            // 恢复默认状态
            textBox.IsReadOnly = false;
            // Fixed values are written here, so any Cursor or Background the box had before
            // capture was enabled is not brought back.
            textBox.Cursor = Cursors.IBeam;
            textBox.Background = Brushes.Transparent; // 恢复默认透明背景
        }
    }

    /// <summary>
    /// 确保文本框处于正确的只读与光标状态
    /// </summary>
    /// <param name="textBox"></param>
    private static void EnsureTextBoxState(TextBox textBox)
    {
        // The property check means a call on a box with capture off changes nothing.
        if (GetEnableShortcutCapture(textBox))
        {
            // A read-only TextBox still takes focus and receives key events, which the capture
            // needs, while its own typing and pasting are blocked.
            textBox.IsReadOnly = true;
            textBox.Cursor = Cursors.Hand;
            // A focused box keeps the highlight that GotFocus gave it.
            if (!textBox.IsFocused)
                textBox.Background = Brushes.Transparent; // 保持默认背景
        }
    }

    /// <summary>
    /// 监听 Loaded 事件
    /// </summary>
    private static void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            EnsureTextBoxState(textBox);
        }
    }

    /// <summary>
    /// 监听 LayoutUpdated 事件（每次布局更新都会触发）
    /// </summary>
    private static void TextBox_LayoutUpdated(object sender, EventArgs e)
    {
        // LayoutUpdated is raised for layout passes anywhere in the tree, not just this box, so
        // this runs often and EnsureTextBoxState stays a few property sets.
        if (sender is TextBox textBox)
        {
            EnsureTextBoxState(textBox);
        }
    }

    /// <summary>
    /// 监听 IsVisibleChanged 事件
    /// </summary>
    private static void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Only a change to visible needs the state reapplied; hiding the box is ignored.
        if (sender is TextBox textBox && textBox.IsVisible)
        {
            EnsureTextBoxState(textBox);
        }
    }

    /// <summary>
    /// 监听 Unloaded 事件，清理资源
    /// </summary>
    private static void TextBox_Unloaded(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            // Unloading only takes the box out of the static map; its handlers and the property
            // stay, so a box that is loaded again, in a tab or template, still captures.
            _eventHandlers.Remove(textBox);
        }
    }

    /// <summary>
    /// 安全地从当前 Application 查找资源，避免设计器/异常情况下空引用崩溃
    /// </summary>
    private static Brush FindResource(string resourceKey)
    {
        // Application.FindResource throws when the key is missing, and Application.Current is null
        // where no Application exists; both cases return null, as does a resource that is not a
        // Brush.
        try
        {
            return Application.Current?.FindResource(resourceKey) as Brush;
        }
        catch
        {
            return null;
        }
    }

    #region 焦点管理事件
    /// <summary>
    /// 获得焦点时的处理：改变背景色并全选文本
    /// </summary>
    private static void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            EnsureTextBoxState(textBox);
            // Set after EnsureTextBoxState so the highlight is the last background written on
            // focus; without a HighlightBrush resource the system highlight brush is used.
            textBox.Background = FindResource("HighlightBrush") ?? SystemColors.HighlightBrush;
            // Selecting all shows the stored shortcut as selected; the next recorded combination
            // replaces the whole Text anyway.
            textBox.SelectAll();
        }
    }

    /// <summary>
    /// 失去焦点时的处理：恢复默认背景色
    /// </summary>
    private static void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            EnsureTextBoxState(textBox);
            // Set explicitly because EnsureTextBoxState clears the background only when IsFocused
            // is already false at this point.
            textBox.Background = Brushes.Transparent; // 恢复默认透明背景
        }
    }
    #endregion

    /// <summary>
    /// 预览文本输入（IME等）时拦截，防止直接输入文本
    /// 只允许通过键盘按键输入快捷键组合
    /// </summary>
    private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // 阻止所有文本输入（包括IME输入法）
        e.Handled = true;
    }

    /// <summary>
    /// 监听键盘按下事件，将按键组合转换为快捷键字符串
    /// </summary>
    private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // PreviewKeyDown runs before the TextBox's own key handling, so marking it handled below
        // stops keys such as Tab, arrows or Backspace from moving focus, moving the caret or
        // editing text. Ignored keys are swallowed too.
        if (sender is not TextBox textBox)
            return;

        // 标记该事件已被处理，防止进一步传递
        e.Handled = true;

        // 获取当前修饰键状态（Ctrl, Alt, Shift, Win）
        var modifiers = Keyboard.Modifiers;

        // 获取实际按键（考虑系统按键如Alt+F4等）
        var key = e.Key == Key.System ? e.SystemKey : e.Key;

        // 特殊按键特殊处理
        if (HandleSpecialKeys(textBox, key, modifiers))
            return;

        // 忽略单独的修饰键按下（如只按Ctrl, 不进行其他操作）
        if (_ignoredKeys.Contains(key))
            return;

        // 如果配置要求必须有修饰键，则忽略没有修饰键的普通按键
        if (GetRequireModifier(textBox) && modifiers == ModifierKeys.None)
            return;

        // 构建并设置快捷键字符串
        var shortcutString = BuildShortcutString(key, modifiers, GetDisplayFormat(textBox));
        // The string is empty only when no part was built; the previous text is then kept.
        if (!string.IsNullOrEmpty(shortcutString))
        {
            textBox.Text = shortcutString;
            // Replacing Text resets the caret, so it is moved back to the end.
            textBox.CaretIndex = textBox.Text.Length;
        }
    }

    /// <summary>
    /// 允许Esc清空输入框内容
    /// </summary>
    /// <param name="textBox"></param>
    /// <param name="key"></param>
    /// <param name="modifiers"></param>
    /// <returns></returns>
    private static bool HandleSpecialKeys(TextBox textBox, Key key, ModifierKeys modifiers)
    {
        // Returns true only when the key acted as a command and must not be recorded; returning
        // false sends it on to the ignore and modifier checks.
        switch (key)
        {
            // With AllowClear off this breaks out, and Escape is recorded like any other key, as
            // "Escape" from Key.ToString().
            case Key.Escape:
                // Esc键清空输入框（如果允许）
                if (GetAllowClear(textBox))
                {
                    textBox.Text = "";
                    return true;
                }
                break;

            // With any modifier held these break out and are recorded; for example Ctrl+Delete
            // becomes "Ctrl+Delete" in Standard format.
            case Key.Back:
            case Key.Delete:
                // Backspace或Delete键清空输入框（仅当无修饰键时）
                if (modifiers == ModifierKeys.None)
                {
                    textBox.Text = "";
                    return true;
                }
                break;

            // Enter, with or without modifiers, only moves focus to the next element in tab order
            // and is never written as text.
            case Key.Return:
                // 回车键移动焦点到下一个控件
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return true;
        }

        return false;
    }

    /// <summary>
    /// 定义需要忽略的按键（通常是修饰键本身）
    /// 当这些按键单独按下时，不进行处理，等待与其他按键组合
    /// </summary>
    private static readonly HashSet<Key> _ignoredKeys = new()
    {
        Key.LeftCtrl, Key.RightCtrl,
        Key.LeftShift, Key.RightShift,
        Key.LeftAlt, Key.RightAlt,
        Key.LWin, Key.RWin,
        Key.Tab,
        Key.Capital,
        Key.NumLock,
        Key.Snapshot, // Print Screen
        Key.Pause
    };

    /// <summary>
    /// 根据按键和修饰键构建快捷键字符串
    /// </summary>
    /// <param name="key">主按键</param>
    /// <param name="modifiers">修饰键组合</param>
    /// <param name="format">显示格式</param>
    /// <returns>格式化的快捷键字符串，如 "Ctrl+C", "Alt+Shift+Enter"</returns>
    private static string BuildShortcutString(Key key, ModifierKeys modifiers, ShortcutDisplayFormat format)
    {
        // Modifiers are added in the fixed order Ctrl, Alt, Shift, Win, whatever the press order.
        // For example, Shift+Ctrl+S gives "Ctrl+Shift+S" in Standard, "Ctrl + Shift + S" in Spaced
        // and "⌃⇧S" in Symbolic.
        var parts = new List<string>();

        // 按固定顺序添加修饰键
        if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add(GetModifierString("Ctrl", format));
        if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add(GetModifierString("Alt", format));
        if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add(GetModifierString("Shift", format));
        if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add(GetModifierString("Win", format));

        // 添加主按键
        var keyString = GetKeyString(key, format);
        // The main key always comes after the modifiers.
        if (!string.IsNullOrEmpty(keyString)) parts.Add(keyString);

        // With no parts, an empty string is returned rather than a lone separator.
        if (parts.Count == 0) return "";

        return string.Join(GetSeparator(format), parts);
    }

    /// <summary>
    /// 根据格式样式将修饰键字符串进行专门化
    /// </summary>
    private static string GetModifierString(string modifier, ShortcutDisplayFormat format)
    {
        // Only Symbolic changes the text; Standard, Compact and Spaced keep the plain names.
        return format switch
        {
            ShortcutDisplayFormat.Compact => modifier, // Ctrl, Alt, Shift, Win
            ShortcutDisplayFormat.Symbolic => modifier switch // 符号形式
            {
                "Ctrl" => "⌃",
                "Alt" => "⌥",
                "Shift" => "⇧",
                "Win" => "⊞",
                _ => modifier
            },
            _ => modifier // Standard
        };
    }

    /// <summary>
    /// 为按键生成显示字符串
    /// 处理特殊按键的名称转换和格式化
    /// </summary>
    private static string GetKeyString(Key key, ShortcutDisplayFormat format)
    {
        // Arms are tried in order and fall back to Key.ToString(), so Escape gives "Escape". Digit
        // keys drop the leading letter: "D7" becomes "7". Keypad digits keep the text after the
        // six-letter "NumPad" prefix, so NumPad4 gives "Num4". OEM keys give their unshifted
        // character, so OemPlus gives "=".
        return key switch
        {
            // 方向键：支持文字和符号两种显示格式
            Key.Up => format == ShortcutDisplayFormat.Symbolic ? "↑" : "Up",
            Key.Down => format == ShortcutDisplayFormat.Symbolic ? "↓" : "Down",
            Key.Left => format == ShortcutDisplayFormat.Symbolic ? "←" : "Left",
            Key.Right => format == ShortcutDisplayFormat.Symbolic ? "→" : "Right",

            // 特殊控制键：使用标准名称
            Key.Space => "Space",
            Key.Return => "Enter",
            Key.Back => "Backspace",
            Key.Delete => "Delete",
            Key.Insert => "Insert",
            Key.Home => "Home",
            Key.End => "End",
            Key.Prior => "PageUp",
            Key.Next => "PageDown",
            Key.Tab => "Tab",

            // 数字键 D0-D9 转换为 0-9
            >= Key.D0 and <= Key.D9 => key.ToString().Substring(1),

            // 字母键 A-Z 保持原样
            >= Key.A and <= Key.Z => key.ToString(),

            // 功能键 F1-F12
            >= Key.F1 and <= Key.F12 => key.ToString(),

            // 小键盘数字 NumPad0-NumPad9
            >= Key.NumPad0 and <= Key.NumPad9 => "Num" + key.ToString().Substring(6),

            // OEM键盘符号：转换为可视化的符号形式
            Key.Oem1 => ";",        // ; :
            Key.Oem2 => "/",        // / ?
            Key.Oem3 => "`",        // ` ~
            Key.Oem4 => "[",        // [ {
            Key.Oem6 => "]",        // ] }
            Key.Oem102 => "\\",     // \ |
            Key.Oem5 => "\\",       // \ | on the standard keyboard
            Key.Oem7 => "'",        // ' "
            Key.OemComma => ",",    // , <
            Key.OemPeriod => ".",   // . >
            Key.OemMinus => "-",    // - _
            Key.OemPlus => "=",     // = +

            // 默认情况：直接转换为字符串
            _ => key.ToString()
        };
    }

    /// <summary>
    /// 获取分隔符
    /// </summary>
    private static string GetSeparator(ShortcutDisplayFormat format)
    {
        // Standard and Compact both join with "+", so those two formats produce identical strings.
        return format switch
        {
            ShortcutDisplayFormat.Compact => "+",
            ShortcutDisplayFormat.Spaced => " + ",
            ShortcutDisplayFormat.Symbolic => "", // 符号形式不需要分隔符
            _ => "+"
        };
    }

    /// <summary>
    /// WPF依赖项属性：是否允许通过Esc清空输入框
    /// 数据类型：bool
    /// 默认值：true
    /// </summary>
    public static readonly DependencyProperty AllowClearProperty =
        DependencyProperty.RegisterAttached("AllowClear", typeof(bool), typeof(ShortcutCaptureBehavior), new PropertyMetadata(true));

    /// <summary>
    /// WPF依赖项属性：是否强制要求必须有修饰键（Ctrl/Alt/Shift/Win）
    /// 数据类型：bool
    /// 默认值：false
    /// 当为true时，单独的按键（如只按A）将被忽略
    /// </summary>
    public static readonly DependencyProperty RequireModifierProperty =
        DependencyProperty.RegisterAttached("RequireModifier", typeof(bool), typeof(ShortcutCaptureBehavior), new PropertyMetadata(false));

    /// <summary>
    /// WPF依赖项属性：快捷键显示格式
    /// 数据类型：ShortcutDisplayFormat
    /// 默认值：Standard
    /// </summary>
    public static readonly DependencyProperty DisplayFormatProperty =
        DependencyProperty.RegisterAttached("DisplayFormat", typeof(ShortcutDisplayFormat), typeof(ShortcutCaptureBehavior), new PropertyMetadata(ShortcutDisplayFormat.Standard));

    // 快捷键行为属性访问器
    public static bool GetAllowClear(DependencyObject obj) => (bool)obj.GetValue(AllowClearProperty);
    /// <summary>
    /// AllowClear governs only Escape; Backspace and Delete clear the box whenever no modifier is
    /// held.
    /// </summary>
    public static void SetAllowClear(DependencyObject obj, bool value) => obj.SetValue(AllowClearProperty, value);

    /// <summary>
    /// When true, a key pressed with no modifier is dropped. Escape, Backspace, Delete and Enter
    /// are handled before this check and still act.
    /// </summary>
    public static bool GetRequireModifier(DependencyObject obj) => (bool)obj.GetValue(RequireModifierProperty);
    public static void SetRequireModifier(DependencyObject obj, bool value) => obj.SetValue(RequireModifierProperty, value);

    /// <summary>
    /// DisplayFormat has no change callback, so changing it does not reformat text already in the
    /// box; it applies from the next recorded press.
    /// </summary>
    public static ShortcutDisplayFormat GetDisplayFormat(DependencyObject obj) => (ShortcutDisplayFormat)obj.GetValue(DisplayFormatProperty);
    public static void SetDisplayFormat(DependencyObject obj, ShortcutDisplayFormat value) => obj.SetValue(DisplayFormatProperty, value);
}
