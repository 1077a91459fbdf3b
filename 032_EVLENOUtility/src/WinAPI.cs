using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace EVLENO.Utility
{
    /// <summary>
    /// The Win32 window functions the add-in calls.
    /// </summary>
    public static class WinAPI
    {
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010
        }

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(uint hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Fills the rectangle with the window's left, top, right and bottom, in that field order
        /// (X, Y, Width, Height).
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rectangle lpRect);
    }
}
