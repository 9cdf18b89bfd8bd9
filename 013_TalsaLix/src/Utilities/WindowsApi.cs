/*
 * Declares Win32 calls for reading a window's screen rectangle, either its raw bounds or its DWM
 * frame bounds, and for finding the thread and process that own a window.
 */
using System;
using System.Runtime.InteropServices;

namespace TalsaLix.Utilities
{
    public static class WindowsApi
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

        /// <summary>
        /// With this attribute, DwmGetWindowAttribute fills a RECT, so cbAttribute is passed 16,
        /// the size of RECT.
        /// </summary>
        public const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int lpdwProcessId);
    }
}
