/*
 * Reports a main-frame page load that ends with an HTTP status of 400 or more to the constructor's
 * callback, which is called with a null sender and null arguments.
 */
using CefSharp;
using CefSharp.Internals;
using System;

namespace EllaRia
{
    public class LoadHandler : ILoadHandler
    {
        private EventHandler loadError;

        public LoadHandler(EventHandler errorHandler)
        {
            loadError = errorHandler;
        }

        #region ILoadHandler Members

        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {
            // A 404 in the main frame triggers the callback, while the same 404 inside an iframe,
            // or a status of 0, does not.
            if (((frameLoadEndArgs.HttpStatusCode >= 400) && (frameLoadEndArgs.Frame.IsMain)))
            {
                if (loadError != null)
                    loadError(null, null);
            }
        }

        public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
        {
        }

        public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
        {
        }

        public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
        }

        #endregion ILoadHandler Members
    }
}
