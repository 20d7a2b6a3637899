/*
 * Mirrors the Win32 MONITORINFO layout so it can be marshaled to native code, with cbSize preset
 * to its own marshaled size.
 */
using System.Runtime.InteropServices;
using NeatView.Interop;

namespace NeatView.Controls
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
    public class Monitorinfo
    {
        public int cbSize = Marshal.SizeOf(typeof(Monitorinfo));
        public Rect rcMonitor = new Rect();
        public Rect rcWork = new Rect();
        public int dwFlags = 0;
    }
}
