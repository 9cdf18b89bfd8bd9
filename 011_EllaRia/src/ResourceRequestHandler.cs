/*
 * Handles each resource request of the login browser. It logs start and completion, adds an
 * Accept-Language header with the culture code, reports redirect targets to an optional callback,
 * and supplies a cookie filter that allows all cookies.
 */
using System;
using CefSharp;
using NLog;

namespace EllaRia
{
    class ResourceRequestHandler : IResourceRequestHandler, IDisposable
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private string _cultureCode;

        /// <summary>
        /// May be null, since RequestHandler's redirect parameter defaults to null.
        /// OnResourceRedirect checks for this before calling.
        /// </summary>
        private event RequestHandler.RedirectEventHandler _redirect;

        /// <summary>
        /// The same filter instance is returned for every request.
        /// </summary>
        public CookieAccessFilter cookieFilter = new CookieAccessFilter();

        public ResourceRequestHandler(string cultureCode, RequestHandler.RedirectEventHandler redirect)
        {
            _cultureCode = cultureCode;
            _redirect = redirect;
        }

        public ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return (cookieFilter);
        }

        public IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            // Null means the request is loaded from the network as usual.
            return (null);
        }

        public IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return null;
        }

        public CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            logger.Info($"Started {request.Method} on {request.Url}");
            dynamic headers = request.Headers;
            // The value is the two-letter UI language code from LoginForm, for example en on an
            // English system.
            headers.Add("Accept-Language", _cultureCode);
            request.Headers = headers;
            return (CefReturnValue.Continue);   // Was Handled, but we should continue. Otherwise Cookies are not sent and therefore not received.
        }

        /// <summary>
        /// False means URLs with schemes Chromium cannot handle are not passed to the operating
        /// system.
        /// </summary>
        public bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return false;
        }

        public void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, Int64 receivedContentLength)
        {
            logger.Info($"Completed {request.Method} on {request.Url}");
        }

        public void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {
            // Only the new URL is reported. newUrl is not changed, so the redirect proceeds as
            // given.
            if (_redirect != null)
                _redirect(newUrl);
        }

        public bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // False keeps the response as received without restarting the request.
            return false;
        }

        public void Dispose()
        {
            
        }
    }
}
