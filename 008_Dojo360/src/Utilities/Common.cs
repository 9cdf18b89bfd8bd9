using System;
using System.IO;
using NLog;

namespace Dojo360.Utilities
{
    internal static class Common
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Deletes the update installer that an earlier run downloaded to the temp folder
        /// (BelriDex UpdateWindow); it has done its work by the time the program starts again.
        /// </summary>
        public static void CleanUp()
        {
            string installer = Path.Combine(Path.GetTempPath(), "Dojo360Update.exe");
            try
            {
                if (File.Exists(installer))
                {
                    File.Delete(installer);
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "Could not delete " + installer);
            }
        }

        /// <summary>
        /// A message box with an OK button; the title defaults to the program's name.
        /// </summary>
        public static void ShowMessage(string msg, string title = null)
        {
            BelriDex.Dialogs.MessageBoxWindow.ShowMessage(msg, title ?? ControlModule.AppLongName);
        }
    }
}
