/*
 * Trims Chromium's right-click menu by removing view source, undo, redo and print, and takes over
 * running the menu so CEF shows no default one.
 */
using CefSharp;
using System.Collections.Generic;

namespace EllaRia
{
    public class MenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Remove(CefMenuCommand.ViewSource);       // Prevent Ctrl + U  
            model.Remove(CefMenuCommand.Undo);             // Prevent Ctrl + Z (Undo)
            model.Remove(CefMenuCommand.Redo);             // Prevent Ctrl + Y (Redo)
            model.Remove(CefMenuCommand.Print);            // Prevent Ctrl + P (Print)
            // When the removals leave a single entry whose command id is NotFound, the menu is
            // cleared rather than left with that lone entry.
            if (model.Count == 1 && model.GetCommandIdAt(0) == CefMenuCommand.NotFound)
            {
                model.Clear();
            }
        }
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        /// <summary>
        /// Returning true tells CEF that this handler runs the menu. The callback is not used here.
        /// </summary>
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return true;
        }
    }
}
