using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using PelriZa.Servers;

namespace TalsaLix.Utilities
{
    /// <summary>
    /// Shares the slide-show window with participants: captures it from the screen and uploads
    /// the picture.
    /// </summary>
    internal static class ScreenShot
    {
        /// <summary>
        /// Captures the window (its frame bounds without the invisible border) as a JPEG, uploads
        /// it and returns what the upload gives back for it.
        /// </summary>
        public static string UploadScreenShort(IntPtr hwnd)
        {
            WindowsApi.RECT rect;
            if (WindowsApi.DwmGetWindowAttribute(hwnd, WindowsApi.DWMWA_EXTENDED_FRAME_BOUNDS, out rect, Marshal.SizeOf(typeof(WindowsApi.RECT))) != 0)
            {
                WindowsApi.GetWindowRect(hwnd, out rect);
            }

            using (Bitmap image = new Bitmap(Math.Max(1, rect.right - rect.left), Math.Max(1, rect.bottom - rect.top)))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.CopyFromScreen(rect.left, rect.top, 0, 0, image.Size);
                }
                image.Save(stream, ImageFormat.Jpeg);
                return ContentServer.Instance.FileStackUpload("slide.jpg", stream.ToArray());
            }
        }
    }
}
