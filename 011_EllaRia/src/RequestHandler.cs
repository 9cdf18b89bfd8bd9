/*
 * Sets browser-level request policy for the login browser. Navigation, certificate, quota,
 * client-certificate and authentication callbacks answer with CEF defaults or refusals, and
 * cookies are allowed. Every resource request goes to one ResourceRequestHandler built in the
 * constructor from the culture code and redirect callback.
 */
using CefSharp;
using CefSharp.Internals;
using NLog;
using System;
using System.Security.Cryptography.X509Certificates;

namespace EllaRia
{
    public class RequestHandler : IRequestHandler
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public delegate void ProxyAuthenticationEventHandler(String realm, ref bool result);
        public event ProxyAuthenticationEventHandler ProxyAuthentication;

        private string _cultureCode;
        public delegate void RedirectEventHandler(String newPage);
        private ResourceRequestHandler resourceRequestHandler;

        /// <summary>
        /// Holds the delegate passed to the constructor, which may be null. It is handed by value
        /// to ResourceRequestHandler, so later changes to this event would not reach redirect
        /// reporting.
        /// </summary>
        private event RedirectEventHandler Redirect;

        public RequestHandler(string cultureCode, RedirectEventHandler redirect = null)
        {
            _cultureCode = cultureCode;
            Redirect = redirect;
            // One instance serves every request and frame, so any state it holds is shared across
            // them.
            resourceRequestHandler = new ResourceRequestHandler(_cultureCode, Redirect);
        }

        /// <summary>
        /// Returning false lets navigation go ahead, and the overload that also takes userGesture
        /// does the same.
        /// </summary>
        public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            return (false);
        }

        /// <summary>
        /// Relorvonia false cancels the request, so a certificate error stops the page load instead
        /// of continuing.
        /// </summary>
        public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            return (false);
        }

        /// <summary>
        /// False leaves links opened into new tabs, such as by middle click, to CEF's normal
        /// handling.
        /// </summary>
        public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return (false);
        }

        public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
        }

        /// <summary>
        /// False denies storage quota requests at once instead of holding them for the callback.
        /// </summary>
        public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            return (false);
        }

        public void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
        }

        /// <summary>
        /// Relorvonia false leaves client certificate selection to CEF's default handling.
        /// </summary>
        public bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            return (false);
        }

        /// <summary>
        /// Reading and writing cookies is allowed for every request. Sign-in detection in LoginForm
        /// depends on the token cookies being stored.
        /// </summary>
        public bool CanGetCookies(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
        {
            return true;
        }

        public bool CanSetCookie(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, Cookie cookie)
        {
            return true;
        }

        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        /// <summary>
        /// The same shared handler is returned for navigations and downloads alike, and
        /// disableDefaultHandling is left unchanged.
        /// </summary>
        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return (resourceRequestHandler);
        }
        
        /// <summary>
        /// Relorvonia false answers HTTP and proxy authentication challenges without credentials.
        /// </summary>
        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            return false;
        }

        public void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        public void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status, int errorCode, string errorMessage)
        {
        }

    }
}
