// Stand-in for the browser behind a ChromiumWebBrowser (not the real browser; see Cef.cs). Each load runs on its own
// thread, as the real browser's do: GET over HTTP with the site's cookies, redirects followed, cookies kept, and the
// events and handler calls raised in a browser's order. Nothing is rendered and no page script or sub-resource runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace CefSharp.Internals
{
	public class Navigator : IBrowser
	{
		// No time limit of its own: a page that never answers keeps loading, as in the real browser.
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
		readonly IWebBrowser owner;
		readonly Frame mainFrame = new Frame();
		int generation;

		public event EventHandler<AddressChangedEventArgs> AddressChanged;
		public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
		public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
		public event EventHandler<LoadErrorEventArgs> LoadError;

		/// <summary>Events are raised with owner as the sender.</summary>
		public Navigator(IWebBrowser owner)
		{
			this.owner = owner;
		}

		/// <summary>Starts loading url; a load still running stops.</summary>
		public void Load(string url)
		{
			int run = Interlocked.Increment(ref generation);
			new Thread(() => Navigate(url, run)) { IsBackground = true, Name = "Browser" }.Start();
		}

		public void StopLoad() => Interlocked.Increment(ref generation);

		bool Stopped(int run) => run != generation || Cef.IsShutDown;

		void Navigate(string url, int run)
		{
			IRequestHandler requestHandler = owner.RequestHandler;
			bool isRedirect = false, loading = false;
			try
			{
				while (!Stopped(run))
				{
					Request request = new Request(url);
					if (requestHandler != null && requestHandler.OnBeforeBrowse(owner, this, mainFrame, request, false, isRedirect))
						break;
					if (!loading)
						RaiseLoadingState(loading = true);
					bool disableDefaultHandling = false;
					IResourceRequestHandler resourceHandler = requestHandler?.GetResourceRequestHandler(owner, this, mainFrame, request, true, false, null, ref disableDefaultHandling);
					ICookieAccessFilter filter = resourceHandler?.GetCookieAccessFilter(owner, this, mainFrame, request);
					if (resourceHandler != null && resourceHandler.OnBeforeResourceLoad(owner, this, mainFrame, request, null) == CefReturnValue.Cancel)
					{
						Fail();
						break;
					}

					Uri uri = new Uri(url);
					CookieManager cookies = (CookieManager)Cef.GetGlobalCookieManager();
					HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, uri);
					foreach (string name in request.Headers.AllKeys)
						message.Headers.TryAddWithoutValidation(name, request.Headers[name]);
					List<Cookie> sent = cookies.For(uri).Where(c => filter == null || filter.CanSendCookie(owner, this, mainFrame, request, c)).ToList();
					if (sent.Count > 0)
						message.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", sent.Select(c => c.Name + "=" + c.Value)));
					HttpResponseMessage reply = http.SendAsync(message).Result;
					byte[] body = reply.Content.ReadAsByteArrayAsync().Result;
					int status = (int)reply.StatusCode;
					Response response = new Response();
					if (reply.Headers.TryGetValues("Set-Cookie", out IEnumerable<string> setCookies))
						foreach (string header in setCookies)
							cookies.Set(uri, header, c => filter == null || filter.CanSaveCookie(owner, this, mainFrame, request, response, c));
					if (Stopped(run))
						break;

					if (status >= 300 && status < 400 && reply.Headers.Location != null)
					{
						string newUrl = new Uri(uri, reply.Headers.Location).AbsoluteUri;
						resourceHandler?.OnResourceRedirect(owner, this, mainFrame, request, response, ref newUrl);
						url = newUrl;
						isRedirect = true;
						continue;
					}

					// The return value is ignored. In CefSharp, true retries the request as the
					// handler changed it.
					resourceHandler?.OnResourceResponse(owner, this, mainFrame, request, response);
					AddressChanged?.Invoke(owner, new AddressChangedEventArgs(url));
					owner.LoadHandler?.OnFrameLoadStart(owner, new FrameLoadStartEventArgs());
					resourceHandler?.OnResourceLoadComplete(owner, this, mainFrame, request, response, UrlRequestStatus.Success, body.Length);
					FrameLoadEndEventArgs end = new FrameLoadEndEventArgs(mainFrame, url, status);
					owner.LoadHandler?.OnFrameLoadEnd(owner, end);
					FrameLoadEnd?.Invoke(owner, end);
					break;
				}
			}
			catch (Exception e) when (e is AggregateException || e is HttpRequestException || e is UriFormatException)
			{
				Fail();
			}
			if (loading)
				RaiseLoadingState(false);
		}

		void Fail()
		{
			LoadErrorEventArgs error = new LoadErrorEventArgs();
			owner.LoadHandler?.OnLoadError(owner, error);
			LoadError?.Invoke(owner, error);
		}

		void RaiseLoadingState(bool isLoading)
		{
			LoadingStateChangedEventArgs args = new LoadingStateChangedEventArgs(isLoading);
			owner.LoadHandler?.OnLoadingStateChange(owner, args);
			LoadingStateChanged?.Invoke(owner, args);
		}

		class Frame : IFrame
		{
			public bool IsMain => true;
		}

		class Request : IRequest
		{
			NameValueCollection headers = new NameValueCollection();

			public Request(string url)
			{
				Url = url;
			}

			public string Method => "GET";
			public string Url { get; }

			public NameValueCollection Headers
			{
				get { return new NameValueCollection(headers); }
				set { headers = new NameValueCollection(value); }
			}
		}

		class Response : IResponse
		{
		}
	}
}
