/*
 * Holds the URL path, HTTP method and API version for one server call.
 */
namespace PelriZa
{
	public class RequestData
	{
		public string url;
		public string method;
		public string version = "01";

		public RequestData(string url, string method, string version)
		{
			this.url = url;
			this.method = method;
			this.version = version;
		}
	}
}
