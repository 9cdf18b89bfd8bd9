/*
 * Forwards CEF's notice that focus is leaving the browser to the constructor's callback, passing
 * the browser as sender and whether focus moves forward.
 */
using CefSharp;

namespace EllaRia
{
    public class FocusHandler : IFocusHandler
    {
        public delegate void LostFocusEventHandler(object sender, bool next);
        LostFocusEventHandler lostFocus;

        /// <summary>
        /// The delegate must not be null, because OnTakeFocus invokes it without a check.
        /// </summary>
        public FocusHandler(LostFocusEventHandler lostFocusEvent)
        {
            this.lostFocus = lostFocusEvent;
        }

        public void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        public bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source)
        {
            return false;
        }

        public void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next)
        {
            lostFocus.Invoke(chromiumWebBrowser, next);
        }
    }
}
