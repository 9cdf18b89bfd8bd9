/*
 * Sends JSON requests over HttpWebRequest and returns the response body as a string, adding
 * ApiParams values to the query string. Every request carries version, application key,
 * application version and a date-based hash header. Non-empty bodies are gzip-compressed by
 * default. Authentication cookies are rescoped to a URL's domain and sent to any URI containing
 * that domain, and server-set cookies are merged into the same list. Initialize and Terminate set
 * and clear the shared instance. PagingModel pulls further pages through any IRequestHandler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Converters;
using NLog;

namespace PelriZa
{
	[ExcludeFromCodeCoverage]
	public class JalraTix : IRequestHandler
	{
		public const string APPLICATION_KEY = "YOUR_APPLICATION_KEY";
		public const string INSTRUCTOR_APPLICATION_KEY = "YOUR_INSTRUCTOR_APPLICATION_KEY";

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Lower bound for every request timeout, in milliseconds. InternalRequest raises any
		/// smaller value, including the default of -1, up to this one.
		/// </summary>
		internal static int DEFAULT_TIMEOUT = 10000;

		/// <summary>
		/// Sent as the Application-Version header on each request.
		/// </summary>
		public static string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

		/// <summary>
		/// Cookies attached to outgoing requests. This holds the domain-scoped copies made by
		/// AddDomainCookie and any cookies the server sets in its responses.
		/// </summary>
		private readonly List<Cookie> _cookies = new List<Cookie>();
		
		/// <summary>
		/// Original registered cookies, keyed by name. AddLocalCookie ignores response cookies with
		/// these names. ClearAuthentication empties only _cookies and leaves this table as it is.
		/// </summary>
		private SortedList<string, Cookie> _domaincookies = new SortedList<string, Cookie>();

		public static readonly IsoDateTimeConverter jsonDateConverter = new IsoDateTimeConverter();
		/// <summary>
		/// Base for response models that arrive in pages. A subclass reports how many records it
		/// already holds and appends each further page in Load.
		/// </summary>
		public abstract class PagingModel
		{
			public PagingInfoModel paginginfo;
			public int AdditionalRecordCount
			{
				get
				{
					// For example, with maxResults 120 and 50 records loaded, this gives 70. A
					// value of zero or less means no more pages.
					return paginginfo.maxResults - CurrentCount;
				}
			}

			public abstract void Load(string additionalData);
			public abstract int CurrentCount { get; }

			public class PagingInfoModel
			{
				public int maxResults;
			}

			public void FetchRemainingData(IRequestHandler requestHandler, string uri, string method, string version, string body = null)
			{
				// The loop ends only when Load raises CurrentCount to maxResults. Each pass
				// requests the page that starts at the current count.
				while (AdditionalRecordCount > 0)
				{
					ApiParams apiParams = new ApiParams();
					apiParams.offset = CurrentCount;
					string additionalData = null;

					additionalData = requestHandler.Request(uri,
						method,
						version,
						body,
						apiParams);

					Load(additionalData);
				}
			}

			public void FetchRemainingDataWithParams(IRequestHandler requestHandler, string uri, string method, string version, ApiParams apiParams)
			{
				while (AdditionalRecordCount > 0)
				{
					// This writes the offset into the caller's ApiParams, so the object keeps the
					// last offset when the method returns.
					apiParams.offset = CurrentCount;
					string additionalData = null;

					additionalData = requestHandler.Request(uri,
						method,
						version,
						null,
						apiParams);

					Load(additionalData);
				}
			}
		}

		private static JalraTix _instance = null;

		public static JalraTix Instance => _instance;

		/// <summary>
		/// Returns a new instance with no cookies on every access. It is separate from the shared
		/// Instance.
		/// </summary>
		public static JalraTix CleanInstance => new JalraTix();

		public static void SetDefaultTimeOut(int timeout)
		{
			// Only values above 10000 are accepted. Smaller values are ignored, so the minimum
			// timeout can only rise.
			if (timeout > 10000)
			{
				DEFAULT_TIMEOUT = timeout;
			}
		}

		public static void Initialize(Cookie authCookie, Cookie identCookie, string url)
		{
			_instance = new JalraTix(authCookie, identCookie, url);
		}

		public void SetAuthentication(Cookie authCookie, Cookie identCookie, string url)
		{
			_cookies.Clear();
			RegisterCookies(authCookie, identCookie, url);
		}

		public void ClearAuthentication()
		{
			_cookies.Clear();
		}

		public static void Terminate()
		{
			_instance = null;
		}

		public static JalraTix NewInstance(Cookie authCookie, Cookie identCookie, string url)
		{
			return new JalraTix(authCookie, identCookie, url);
		}

		/// <summary>
		/// Concatenates the base and the path, then replaces each "{i}" with args[i] without
		/// encoding. For example, the path "/items/{0}" with the argument "7" becomes base +
		/// "/items/7".
		/// </summary>
		public static string ConstructUri(string primaryUri, string path, params string[] args)
		{
			string result = null;
			result = primaryUri + path;
			for (int i = 0; i < args.Length; i++)
			{
				result = result.Replace("{" + i + "}", args[i]);
			}
			return result;
		}

		public void RegisterCookies(Cookie authCookie, Cookie identCookie, string url)
		{
			if (authCookie != null)
				AddDomainCookie(authCookie, url);

			if (identCookie != null)
				AddDomainCookie(identCookie, url);
		}

		public List<Cookie> GetCookies()
		{
			return _cookies;
		}

		private JalraTix(Cookie authCookie, Cookie identCookie, string url)
		{
			_cookies.Clear();
			RegisterCookies(authCookie, identCookie, url);
		}

		private JalraTix()
		{
			_cookies.Clear();
		}

		/// <summary>
		/// This overload sends no ApiParams. The ApiParams overload always uses APPLICATION_KEY and
		/// gzip.
		/// </summary>
		public string Request(string uri, string method, string version, string body = null, int timeout = -1, string appKey = APPLICATION_KEY, bool useGzip = true)
		{
			return InternalRequest(uri, method, version, body, null, timeout, appKey, useGzip);
		}

		public string Request(string uri, string method, string version, string body, ApiParams apiParams, int timeout = -1)
		{
			return InternalRequest(uri, method, version, body, apiParams, timeout, APPLICATION_KEY, true);
		}


		private string InternalRequest(string uri, string method, string version, string body, ApiParams apiParams, int timeout = -1, string appKey = APPLICATION_KEY, bool useGzip = true)
		{
			HttpWebRequest webRequest;
			HttpWebResponse webResponse;
			string requestStr = body;
			UriBuilder uriBuilder = new UriBuilder(uri);

			// For example, a timeout of -1 or 2000 becomes 10000 while the default is unchanged.
			if (timeout < DEFAULT_TIMEOUT)
			{
				timeout = DEFAULT_TIMEOUT;
			}

			var query = HttpUtility.ParseQueryString(uriBuilder.Query);
			if (apiParams != null)
			{
				if (apiParams.search != null)
				{
					query["search"] = apiParams.search;
				}
				if (apiParams.offset != null)
				{
					query["offset"] = ((int)apiParams.offset).ToString();
				}
				if (apiParams.pageSize != null)
				{
					query["pageSize"] = ((int)apiParams.pageSize).ToString();
				}
				// SortedList keeps its keys in order. For example, {date: desc, name: asc} becomes
				// sort=date:desc;name:asc.
				if (apiParams.sortList != null && apiParams.sortList.Count > 0)
				{
					List<string> sortTerms = new List<string>();
					foreach (string key in apiParams.sortList.Keys)
					{
						sortTerms.Add(key + ":" + apiParams.sortList[key]);
					}
					query["sort"] = string.Join(";", sortTerms);
				}
				if (apiParams.filterList != null && apiParams.filterList.Count > 0)
				{
					// Filters are written after search, offset, pageSize and sort. A filter with
					// one of those names therefore overwrites that value.
					foreach (string key in apiParams.filterList.Keys)
					{
						query[key] = apiParams.filterList[key];
					}
				}
			}
			// This parameter is set on every request and replaces any value already in the URI.
			query["pollingProductType"] = "VESPA";
			uriBuilder.Query = query.ToString();

			webRequest = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
			
			webRequest.Timeout = timeout;
			webRequest.ReadWriteTimeout = timeout;
			webRequest.Method = method;
			webRequest.UseDefaultCredentials = true;
			webRequest.ContentType = "application/json";
			webRequest.Accept = "application/json";

			if (useGzip)
			{
				webRequest.Headers.Add("Accept-Encoding", "gzip");
			}
			webRequest.Headers.Add("Api-Version", version);
			webRequest.Headers.Add("Application-Id", appKey);
			webRequest.Headers.Add("Application-Version", appVersion);
			webRequest.Headers.Add("Application-Secret", GetSecret(appKey));

			// Content-Encoding is added only for a non-empty body. WriteRequestStream reads this
			// header to decide whether to compress, so it must be set before the body is written.
			if (useGzip && !String.IsNullOrEmpty(requestStr))
			{
				webRequest.Headers.Add("Content-Encoding", "gzip");
			}
			if (_cookies != null)
			{
				if (webRequest.CookieContainer == null)
				{
					webRequest.CookieContainer = new CookieContainer();
				}
				foreach (Cookie cookie in _cookies)
				{
					// This is a substring test against the full URI. For example, a cookie scoped
					// to ".host.net" is sent to any URI that contains that text. Each cookie is
					// re-created with path "/".
					if (uri.Contains(cookie.Domain))
					{
						try
						{
							webRequest.CookieContainer.Add(webRequest.RequestUri,
								new Cookie(cookie.Name, cookie.Value, "/", cookie.Domain));
						}
						catch (Exception e)
						{
							logger.Error(e, "Error accessing cookie '" + cookie.Name + "' from request to '" + uri + "'");
						}
					}
				}
			}
			// The body is written only after all headers are set, because HttpWebRequest rejects
			// header changes once the request stream is open.
			if (requestStr != null)
			{
				WriteRequestStream(webRequest, requestStr);
			}
			else
			{
				webRequest.ContentLength = 0;
			}
			try
			{
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if (webResponse.Cookies.Count > 0)
				{
					foreach (var cookie in webResponse.Cookies)
					{
						// Server-set cookies join _cookies, so later requests send them.
						AddLocalCookie((Cookie)cookie);
					}
				}
			}
			catch (WebException we)
			{
				// On an HTTP error status the response is still present, so its body is logged and kept
				// with the exception (the stream can't be read twice), which is rethrown to the caller.
				webResponse = (HttpWebResponse)we.Response;
				if (webResponse != null)
				{
					body = ReadResponseStream(webResponse);
					we.Data["ResponseBody"] = body;
					logger.Error(we, "Common Server Request error: "
					                 + webResponse.StatusCode + "\n"
					                 + method + " " + webRequest.RequestUri.ToString()
					                 + "\nRequest: " + requestStr + "\nResponse: " + body);
				}
				else
				{
					logger.Error(we, "Error communicating with: " + webRequest.RequestUri.ToString());
				}
				webRequest.Abort();
				throw we;
			}
			body = ReadResponseStream(webResponse);
			return body;
		}

		/// <summary>
		/// Appends today's local date as MM-dd-yyyy to the key, hashes the UTF-8 bytes with
		/// SHA-256, and returns 64 lowercase hex characters. The value changes at local midnight.
		/// </summary>
		private string GetSecret(string appKey = APPLICATION_KEY)
		{
			string secret = appKey + DateTime.Now.ToString("MM\\-dd\\-yyyy");
			return BitConverter.ToString(new SHA256Cng().ComputeHash(Encoding.UTF8.GetBytes(secret))).Replace("-", "").ToLower();
		}

		private string ReadResponseStream(WebResponse webResponse)
		{
			string responseStr = null;
			// The header comparison ignores case. A missing header fails the match, so the plain
			// reader is used.
			if (String.Compare(webResponse.Headers["Content-Encoding"], "gzip", true) == 0)
			{
				GZipStream unzipStream = new GZipStream(webResponse.GetResponseStream(), CompressionMode.Decompress);
				responseStr = new StreamReader(unzipStream).ReadToEnd();
				unzipStream.Close();
				webResponse.GetResponseStream().Close();
			}
			else
			{
				responseStr = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
				webResponse.GetResponseStream().Close();
			}
			return responseStr;
		}
		/// <summary>
		/// Writes each byte as two uppercase hex digits. Bytes below 16 get a leading zero, for
		/// example 0x0A becomes "0A".
		/// </summary>
		private string GetHexString(byte[] data)
		{
			byte lowerNibble = 0;
			StringBuilder hexString = new StringBuilder();
			foreach (byte b in data)
			{
				lowerNibble = b;
				if (lowerNibble < 16)
				{
					hexString.Append("0" + lowerNibble.ToString("X"));
				}
				else
				{
					hexString.Append(lowerNibble.ToString("X"));
				}
			}
			return hexString.ToString();
		}

		private void WriteRequestStream(WebRequest webRequest, string body)
		{
			byte[] bodyBytes = null;
			// When compressing, the hash header is the SHA-256 of the compressed bytes, not of the
			// original text.
			if (webRequest.Headers["Content-Encoding"] == "gzip")
			{
				MemoryStream ms = new MemoryStream();
				bodyBytes = Encoding.UTF8.GetBytes(body);
				GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress);
				zipStream.Write(bodyBytes, 0, bodyBytes.Length);
				zipStream.Close();
				byte[] data = ms.ToArray();
				webRequest.Headers.Add("hash", GetHexString(SHA256.Create().ComputeHash(data)).ToLower());

				webRequest.GetRequestStream().Write(data, 0, data.Length);
				webRequest.GetRequestStream().Close();
			}
			else
			{
				Stream requestStream = webRequest.GetRequestStream();
				bodyBytes = Encoding.UTF8.GetBytes(body);
				requestStream.Write(bodyBytes, 0, bodyBytes.Length);
				requestStream.Close();
			}
		}

		private void AddDomainCookie(Cookie cookie, string url)
		{
			// Any earlier cookie with this name is dropped first, so each name appears in _cookies
			// at most once after registration.
			RemoveCookie(cookie.Name);
			_cookies.Add(new Cookie(cookie.Name, cookie.Value, null, ExtractDomainFromURL(new Uri(url))));
			if (!_domaincookies.ContainsKey(cookie.Name))
			{
				_domaincookies.Add(cookie.Name, cookie);
			}
			else
			{
				_domaincookies[cookie.Name] = cookie;
			}
		}

		private void RemoveCookie(string name)
		{
			int i = 0;
			while (i < _cookies.Count)
			{
				// The counter does not advance after a removal, because the next element has
				// shifted into index i.
				if (String.Equals(_cookies[i].Name, name))
				{
					_cookies.RemoveAt(i);
					continue;
				}
				i++;
			}
		}

		private void AddLocalCookie(Cookie cookie)
		{
			// Only cookies whose names are not registered are accepted. A cookie with the same
			// name and domain has its value updated in place; otherwise the cookie is appended.
			if (!_domaincookies.ContainsKey(cookie.Name))
			{
				foreach (Cookie oldCookie in _cookies)
				{
					if (oldCookie.Name == cookie.Name && oldCookie.Domain == cookie.Domain)
					{
						oldCookie.Value = cookie.Value;
						return;
					}
				}
				_cookies.Add(cookie);
			}
		}

		/// <summary>
		/// Drops the first host label and keeps the leading dot, so "api.host.net" gives
		/// ".host.net". IP addresses and hosts with at most one dot, such as "host.net", are
		/// returned unchanged.
		/// </summary>
		private string ExtractDomainFromURL(Uri myUri)
		{
			if (!IPAddress.TryParse(myUri.Host, out IPAddress ip4))
			{
				if (myUri.Host.IndexOf('.') == myUri.Host.LastIndexOf('.'))
				{
					return (myUri.Host);
				}
				return (myUri.Host.Substring(myUri.Host.IndexOf(".")));
			}
			else
			{
				return (myUri.Host);
			}
		}
	}
}
