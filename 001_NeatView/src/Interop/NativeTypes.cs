/*
 * Sequential layouts whose fields follow the order of the Win32 RECT, POINT and MINMAXINFO, so
 * they can be marshalled to and from native calls.
 */
using System.Runtime.InteropServices;

namespace NeatView.Interop
{
    /// <summary>The native RECT, as GetMonitorInfo fills it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        /// <summary>
        /// Screen pixels; right and bottom lie just past the rectangle, so width is right minus
        /// left.
        /// </summary>
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>The native MINMAXINFO of WM_GETMINMAXINFO.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Minmaxinfo
    {
        public Point ptReserved;
        public Point ptMaxSize;
        public Point ptMaxPosition;
        public Point ptMinTrackSize;
        public Point ptMaxTrackSize;

        /// <summary>The native POINT.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int x;
            public int y;
        }
    }
}
