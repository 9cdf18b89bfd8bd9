/*
 * Lets every cookie through in both directions: CEF may store any cookie from a response and send
 * any stored cookie with a request.
 */
using CefSharp;

namespace EllaRia
{
    class CookieAccessFilter : ICookieAccessFilter
    {
        public bool CanSaveCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, Cookie cookie)
        {
            return true;
        }

        public bool CanSendCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, Cookie cookie)
        {
            return true;
        }
    }
}
