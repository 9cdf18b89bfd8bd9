/*
 * Blocks every popup window. When the target is an absolute http or https URL, it opens that URL
 * through the operating system's shell instead.
 */
using CefSharp;
using System;
using System.Diagnostics;

namespace EllaRia
{
    public class LifeSpanHandler : ILifeSpanHandler
    {
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return (true);
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // start shell exec to show the URL
            //
            Uri uri;
            // Relative URLs and other schemes, such as mailto or file, fail this test and are
            // dropped without being opened.
            if (Uri.TryCreate(targetUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(targetUrl);
            }
            // The out parameter must be assigned, and null means no CefSharp browser hosts the
            // popup.
            newBrowser = null;

            // do not display a popup
            //
            return (true);
        }
    }
}
