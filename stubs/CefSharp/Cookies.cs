// Stand-in for CefSharp's cookie types (not the real browser); see Cef.cs.
using System;

namespace CefSharp
{
	public class Cookie
	{
		public string Name { get; set; }
		public string Value { get; set; }
		/// <summary>The host for a host-only cookie, else the Domain attribute with a leading dot.</summary>
		public string Domain { get; set; }
		public string Path { get; set; }
		public bool Secure { get; set; }
		public bool HttpOnly { get; set; }
	}

	public interface ICookieManager
	{
		/// <summary>An empty url deletes for every site, an empty name every cookie.</summary>
		bool DeleteCookies(string url, string name);
		bool VisitUrlCookies(string url, bool includeHttpOnly, ICookieVisitor visitor);
	}

	public interface ICookieVisitor : IDisposable
	{
		bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie);
	}

	public interface ICookieAccessFilter
	{
		bool CanSaveCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, Cookie cookie);
		bool CanSendCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, Cookie cookie);
	}
}
