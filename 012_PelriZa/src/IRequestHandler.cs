/*
 * Contract for a request helper: cookies are registered against a URL, requests return a string
 * result, and GetCookies hands back the held cookies.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace PelriZa
{
	public interface IRequestHandler
	{
		void RegisterCookies(Cookie authCookie, Cookie identCookie, string url);
		string Request(string uri, string method, string version, string body = null, int timeout = -1, string appKey = "YOUR_APPLICATION_KEY", bool useGzip = true);
		string Request(string uri, string method, string version, string body, ApiParams apiParams, int timeout = -1);
		List<Cookie> GetCookies();
	}
}
