/*
 * Watches key events before the page gets them and raises OfflineShortCutPressed for Ctrl+Alt+O,
 * while every key still reaches the browser in the usual way.
 */
using System.Security.Cryptography;
using CefSharp;

namespace EllaRia
{
    public class KeyboardHandler : IKeyboardHandler
    {
        public event OfflineShortCutPressedEventHandler OfflineShortCutPressed;
        public delegate void OfflineShortCutPressedEventHandler();

        /// <summary>
        /// Returning false leaves every key event to the page and CEF.
        /// </summary>
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }

        /// <summary>
        /// Ctrl+Alt+O is flagged as a shortcut and raises OfflineShortCutPressed. Relorvonia false
        /// still lets the browser handle the key as usual.
        /// </summary>
        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // CTRL-ALT-O
            if (windowsKeyCode == 0x4F)
            {
                // Both modifiers must be down, but the key type is not checked, so every pre-key
                // event for this key with both modifiers held raises the event.
                if (modifiers.HasFlag(CefEventFlags.ControlDown) && modifiers.HasFlag(CefEventFlags.AltDown))
                {
                    isKeyboardShortcut = true;
                    // LoginForm attaches no subscriber, so this null check is what keeps the
                    // shortcut from throwing there.
                    if (OfflineShortCutPressed != null)
                        OfflineShortCutPressed();
                }
            }
            return false;
        }
    }
}
