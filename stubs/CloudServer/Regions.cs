// Stand-in for the regions service (not the real service): GET api/region lists the regions, and every URL in
// them points back at this server. Pass RegionsUrl where the program takes the regions address.
using System.Collections.Generic;

namespace CloudServer
{
	public partial class CloudServer
	{
		/// <summary>The address to hand to RegionsServer.Initialize; the client appends "/api/region".</summary>
		public string RegionsUrl => BaseUrl.TrimEnd('/');

		partial void RegisterRegions()
		{
			Map("GET", "/api/region", request => Response.Json(new { regions = new[] { Region("local", "This machine"), Region("test.local", "This machine (test)") } }));
		}

		// The gateway and account URLs have no trailing '/' (the client's paths start with one, and it appends
		// "/content"); the polling and content URLs end with '/' (the client's paths there do not start with one).
		object Region(string id, string displayName) => new
		{
			id,
			displayName,
			urls = new List<object>
			{
				new { type = "GLOBAL_JALRATIX", url = GatewayUrl.TrimEnd('/') },
				new { type = "LORVONIA_ACCOUNT", url = AccountUrl.TrimEnd('/') },
				new { type = "POLLING_SERVER", url = PollingUrl },
				new { type = "POLLING", url = BaseUrl + "instructor/" },
				new { type = "CDN_CONTENT", url = BaseUrl + "cdn/" },
			}
		};
	}
}
