// Stand-in for the browser's cookie store (not the real browser; see Cef.cs): keeps the cookies that pages set, in
// memory, and hands them back by site the way a browser matches them (host or parent domain, path, Secure).
using System;
using System.Collections.Generic;
using System.Linq;

namespace CefSharp.Internals
{
	public class CookieManager : ICookieManager
	{
		readonly List<Cookie> cookies = new List<Cookie>();

		public bool DeleteCookies(string url, string name)
		{
			lock (cookies)
				cookies.RemoveAll(c => (string.IsNullOrEmpty(url) || Matches(c, new Uri(url))) && (string.IsNullOrEmpty(name) || c.Name == name));
			return true;
		}

		/// <summary>Visits the site's cookies, longest path first; the visitor is disposed afterwards.</summary>
		public bool VisitUrlCookies(string url, bool includeHttpOnly, ICookieVisitor visitor)
		{
			List<Cookie> found = For(new Uri(url)).Where(c => includeHttpOnly || !c.HttpOnly).ToList();
			using (visitor)
				for (int i = 0; i < found.Count; i++)
				{
					bool delete = false;
					bool more = visitor.Visit(found[i], i, found.Count, ref delete);
					if (delete)
						lock (cookies)
							cookies.Remove(found[i]);
					if (!more)
						break;
				}
			return true;
		}

		internal List<Cookie> For(Uri uri)
		{
			lock (cookies)
				return cookies.Where(c => Matches(c, uri)).OrderByDescending(c => c.Path.Length).ToList();
		}

		/// <summary>Parses one Set-Cookie header of a response from uri; a cookie for another domain is dropped.</summary>
		internal void Set(Uri uri, string header, Func<Cookie, bool> canSave)
		{
			string[] parts = header.Split(';');
			int eq = parts[0].IndexOf('=');
			if (eq <= 0)
				return;
			string path = uri.AbsolutePath.Substring(0, Math.Max(1, uri.AbsolutePath.LastIndexOf('/')));
			Cookie cookie = new Cookie { Name = parts[0].Substring(0, eq).Trim(), Value = parts[0].Substring(eq + 1).Trim(), Domain = uri.Host, Path = path };
			foreach (string part in parts.Skip(1))
			{
				string[] attribute = part.Split(new[] { '=' }, 2);
				string value = attribute.Length > 1 ? attribute[1].Trim() : "";
				switch (attribute[0].Trim().ToLowerInvariant())
				{
					case "domain":
						string domain = value.TrimStart('.').ToLowerInvariant();
						if (uri.Host != domain && !uri.Host.EndsWith("." + domain))
							return;
						cookie.Domain = "." + domain;
						break;
					case "path":
						cookie.Path = value.StartsWith("/") ? value : path;
						break;
					case "secure":
						cookie.Secure = true;
						break;
					case "httponly":
						cookie.HttpOnly = true;
						break;
				}
			}
			if (!canSave(cookie))
				return;
			lock (cookies)
			{
				cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
				cookies.Add(cookie);
			}
		}

		static bool Matches(Cookie cookie, Uri uri)
		{
			bool domain = cookie.Domain.StartsWith(".")
				? uri.Host == cookie.Domain.Substring(1) || uri.Host.EndsWith(cookie.Domain)
				: uri.Host == cookie.Domain;
			string path = uri.AbsolutePath;
			bool pathMatches = path == cookie.Path || path.StartsWith(cookie.Path) && (cookie.Path.EndsWith("/") || path[cookie.Path.Length] == '/');
			return domain && pathMatches && (!cookie.Secure || uri.Scheme == Uri.UriSchemeHttps);
		}
	}
}
