using System;
using NLog;

namespace PelriZa.Servers
{
	/// <summary>
	/// Optional service. While it is not initialized, RequestUrl returns its input unchanged.
	/// </summary>
	public class AccountServer
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		private static AccountServer _instance = null;
		private string _url;
		private IRequestHandler requestHandler;

		public static AccountServer Instance => _instance;
		
		/// <summary>
		/// Terminate AccountServer and return to unassigned value.
		/// </summary>
		public static void Terminate()
		{
			_instance = null;
		}

		/// <summary>
		/// Determine if any AccountServer is available for use.
		/// </summary>
		public static bool IsEnabled => _instance != null;

		/// <summary>
		/// Initialize an AccountServer
		/// </summary>
		/// <param name="url">URL endpoint for the AccountServer</param>
		/// <param name="requestHandler">Request Handler to use</param>
		/// <exception cref="ArgumentException">Thrown if url is null or empty</exception>
		public static void Initialize(string url, IRequestHandler requestHandler)
		{
			if (String.IsNullOrEmpty(url))
			{
				throw new ArgumentException("url is required to use the AccountServer");
			}

			_instance = new AccountServer(url, requestHandler);
		}

		private AccountServer(string url, IRequestHandler serverHandler)
		{
			_url = url;
			this.requestHandler = serverHandler;
		}

		/// <summary>
		/// Shape of both the request body and the reply: {"callback": url}.
		/// </summary>
		private class CallbackObject
		{
			public string callback = null;
		}

		/// <summary>
		/// Request a url..and if not refreshed...return the old url.
		/// </summary>
		/// <param name="requestedUrl">The url to refresh if possible.</param>
		/// <returns>The refreshed url if possible; otherwise, the original url.</returns>
		public static string RequestUrl(string requestedUrl)
		{
			if (_instance != null)
			{
				requestedUrl = _instance.InternalRequestUrl(requestedUrl);
			}
			return requestedUrl;
		}

		/// <summary>
		/// Posts the url and returns the callback from the reply. On any failure, such as a
		/// timeout, an HTTP error or bad JSON, it logs and returns the original url. A reply
		/// without a callback yields null.
		/// </summary>
		protected string InternalRequestUrl(string requestedUrl)
		{
			var url_data = new CallbackObject();

			string content = null;

			try
			{
				url_data.callback = requestedUrl;

				var requestData = MethodUris.AccountServer.requestApi;

				string postBody = Newtonsoft.Json.JsonConvert.SerializeObject(url_data);
				// When the handler is JalraTix, this 2000 ms is raised to its minimum timeout.
				content = requestHandler.Request(
					JalraTix.ConstructUri(_url,  requestData.url),
					requestData.method, 
					requestData.version, 
					postBody, 
					timeout: 2000, 
					useGzip: true);

				requestedUrl = Newtonsoft.Json.JsonConvert.DeserializeObject<CallbackObject>(content).callback;

			}
			catch (Exception exp)
			{
				logger.Error(exp, "Internal Request Error");
			}
			return requestedUrl;
		}
	}
}
