using System;
using System.IO;

namespace TalsaLix.Utilities
{
    internal static class Common
    {
        /// <summary>
        /// A new, unused file name in the temp folder with the given extension (without the dot).
        /// </summary>
        public static string GetTempFileName(string ext)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + ext);
        }

        /// <summary>
        /// Shows a message box with an OK button; without a title the add-in's name is used.
        /// </summary>
        public static void ShowMessage(string message, string title = null)
        {
            BelriDex.Dialogs.MessageBoxWindow.ShowMessage(message, title ?? ControlModule.AppName);
        }
    }
}
