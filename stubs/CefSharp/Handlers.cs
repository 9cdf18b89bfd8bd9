// Stand-in for CefSharp's browser, request and handler types (not the real browser); see Cef.cs.
using System;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;

namespace CefSharp
{
	/// <summary>The browser control, as handlers see it.</summary>
	public interface IWebBrowser
	{
		IRequestHandler RequestHandler { get; set; }
		ILoadHandler LoadHandler { get; set; }
	}

	public interface IBrowser
	{
		void StopLoad();
	}

	public interface IFrame
	{
		bool IsMain { get; }
	}

	public interface IRequest
	{
		string Method { get; }
		string Url { get; }
		/// <summary>A copy: changes count once it is set back.</summary>
		NameValueCollection Headers { get; set; }
	}

	/// <summary>
	/// No members here. CefSharp's exposes the status code, status text, mime type and headers.
	/// </summary>
	public interface IResponse { }
	public interface IRequestCallback { }
	public interface ISslInfo { }
	public interface ISelectClientCertificateCallback { }
	public interface IAuthCallback { }
	public interface IResourceHandler { }
	public interface IResponseFilter { }
	public interface IPopupFeatures { }
	public interface IWindowInfo { }
	public interface IBrowserSettings { }
	public interface IContextMenuParams { }
	public interface IRunContextMenuCallback { }

	public interface IMenuModel
	{
		int Count { get; }
		CefMenuCommand GetCommandIdAt(int index);
		bool Remove(CefMenuCommand commandId);
		bool Clear();
	}

	public enum CefReturnValue { Cancel, Continue }
	/// <summary>
	/// Success is 0 here. In CefSharp it comes after Unknown, so the numbers differ when cast.
	/// </summary>
	public enum UrlRequestStatus { Success }
	public enum CefErrorCode { }
	public enum CefTerminationStatus { }
	public enum WindowOpenDisposition { }
	public enum CefFocusSource { }
	public enum KeyType { }
	public enum CefMenuCommand { NotFound = -1, Undo = 100, Redo = 101, Print = 131, ViewSource = 132 }

	[Flags]
	public enum CefEventFlags { ControlDown = 1 << 2, AltDown = 1 << 3 }

	public interface IRequestHandler
	{
		bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
		void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser);
		bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
		IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
		bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
		bool OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);
		bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);
		bool OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback);
		void OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser);
		void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status, int errorCode, string errorMessage);
	}

	public interface IResourceRequestHandler : IDisposable
	{
		ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
		IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
		IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
		CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
		bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
		void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);
		void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl);
		bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
	}

	public interface ILoadHandler
	{
		void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs);
		void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs);
		void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs);
		void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs);
	}

	/// <summary>Nothing is rendered, so no menu is ever asked for.</summary>
	public interface IContextMenuHandler
	{
		void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
		bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
		void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
		bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
	}

	/// <summary>Nothing is rendered, so no key reaches a page.</summary>
	public interface IKeyboardHandler
	{
		bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
		bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
	}

	/// <summary>No page script runs, so no pop-up is ever asked for.</summary>
	public interface ILifeSpanHandler
	{
		bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
		void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);
		void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
		bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
	}

	/// <summary>Nothing is rendered, so focus never enters or leaves a page.</summary>
	public interface IFocusHandler
	{
		void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser);
		bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source);
		void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next);
	}
}
