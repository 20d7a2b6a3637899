namespace NeatView.Misc;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

/// <summary>
/// Named window messages between processes of the same program: a process registers the names it
/// listens for, and another posts one to all of its windows. A parameter travels as a global atom.
/// </summary>
public static class WindowProcUtil
{
    private static readonly Dictionary<int, string> Registered = new Dictionary<int, string>();

    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int RegisterWindowMessage(string name);

    [DllImport("user32", SetLastError = true)]
    private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32")]
    private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

    [DllImport("user32")]
    private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern ushort GlobalAddAtom(string text);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GlobalGetAtomName(ushort atom, StringBuilder buffer, int size);

    /// <summary>This process's windows report these messages through MsgWnd.CustomMessage.</summary>
    public static void RegisterCustomMessages(params string[] messageIds)
    {
        lock (Registered)
        {
            foreach (var id in messageIds)
                Registered[RegisterWindowMessage(id)] = id;
        }
    }

    internal static bool TryGetMessageId(int msg, out string messageId)
    {
        lock (Registered) return Registered.TryGetValue(msg, out messageId);
    }

    /// <summary>
    /// Posts the message to every top-level window of the other processes of this program (or of
    /// processName). True when at least one window was told.
    /// </summary>
    public static bool SendWndMessageToAllProcesses(string messageId, string parameter, string processName, bool includeCurrentProcess)
    {
        var current = Process.GetCurrentProcess();
        var targets = new HashSet<int>(Process.GetProcessesByName(processName ?? current.ProcessName)
            .Select(p => p.Id)
            .Where(id => includeCurrentProcess || id != current.Id));
        if (targets.Count == 0) return false;

        var msg = RegisterWindowMessage(messageId);
        var atom = string.IsNullOrEmpty(parameter) ? (ushort)0 : GlobalAddAtom(parameter);
        var posted = false;
        EnumWindows((hWnd, _) =>
        {
            GetWindowThreadProcessId(hWnd, out var processId);
            if (targets.Contains(processId) && PostMessage(hWnd, msg, new IntPtr(atom), IntPtr.Zero)) posted = true;
            return true;
        }, IntPtr.Zero);
        return posted;
    }

    /// <summary>The parameter a message carries, or null.</summary>
    internal static string ReadParameter(IntPtr wParam)
    {
        var atom = (ushort)wParam.ToInt64();
        if (atom == 0) return null;
        var buffer = new StringBuilder(256);
        return GlobalGetAtomName(atom, buffer, buffer.Capacity) == 0 ? null : buffer.ToString();
    }
}

/// <summary>
/// Listens on a window for the messages registered with WindowProcUtil.
/// </summary>
public class MsgWnd : IDisposable
{
    private readonly HwndSource _source;

    public MsgWnd(Window window)
    {
        _source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
        _source?.AddHook(WndProc);
    }

    public event EventHandler<CustomMessageArgs> CustomMessage;

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (WindowProcUtil.TryGetMessageId(msg, out var messageId))
        {
            handled = true;
            CustomMessage?.Invoke(this, new CustomMessageArgs(messageId) { Parameter = WindowProcUtil.ReadParameter(wParam) });
        }

        return IntPtr.Zero;
    }

    public void Dispose()
    {
        _source?.RemoveHook(WndProc);
    }
}
