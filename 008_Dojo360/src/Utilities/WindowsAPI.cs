using System;
using System.Runtime.InteropServices;

namespace Dojo360.Utilities
{
    /// <summary>
    /// Win32 calls the windows need.
    /// </summary>
    internal static class WindowsAPI
    {
        /// <summary>
        /// Frees a GDI handle, such as the HBITMAP that Bitmap.GetHbitmap creates.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
