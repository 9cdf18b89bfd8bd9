/*
 * Fetches the list of regions from a server as JSON and lets callers look one up by id or pick one
 * as the selected region. Each region maps server types to URLs. Initialize creates the shared
 * instance, LoadRegions fills Regions, and then GetRegion or GetUrl can be used. SelectedRegion is
 * static and does not depend on an instance.
 */
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelriZa.Servers
{
	public class RegionsServer
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		private class RegionResponse
		{
			public List<RegionData> regions;
		}

		public class UrlData
		{
			public string type;
			public string url;
		}

		public class RegionData
		{
			public string id;
			public string displayName;
			public List<UrlData> urls;

			[JsonIgnore]
			public string DisplayName => displayName;
			[JsonIgnore]
			public string Id => id;
			
			/// <summary>
			/// Returns the URL of the first entry whose type equals serverName exactly, or null if
			/// no entry matches.
			/// </summary>
			public string GetUrl(string serverName)
			{
				foreach(var urlData in urls)
				{
					if (urlData.type == serverName)
					{
						return urlData.url;
					}
				}
				return null;
			}
		}

		private string _url;
		private IRequestHandler requestHandler;

		public List<RegionData> Regions;
		private static RegionData _selectedRegion;

		/// <summary>
		/// The setter logs each change. Setting null logs an empty display name.
		/// </summary>
		public static RegionData SelectedRegion
		{
			get
			{
				return _selectedRegion;
			}
			set
			{
				_selectedRegion = value;
				logger.Info(String.Format("Region set to '{0}'", _selectedRegion?.displayName));
			}
		}

		private static RegionsServer _instance;

		public static RegionsServer Instance => _instance;

		public static void Initialize(string url, IRequestHandler requestHandler)
		{
			if (String.IsNullOrEmpty(url))
			{
				throw new ArgumentException("url is required to use the RosterServer");
			}

			_instance = new RegionsServer(url, requestHandler);
		}

		public static void Terminate()
		{
			_instance = null;
		}

		private RegionsServer(string url, IRequestHandler serverHandler)
		{
			_url = url;
			requestHandler = serverHandler;
		}

		/// <summary>
		/// Returns false and logs any failure of the request or JSON parse. In that case Regions
		/// keeps its previous value.
		/// </summary>
		public bool LoadRegions()
		{
			bool success = false;
			try
			{
				var requestData = MethodUris.RegionsServer.getRegions;

				// Sent without gzip. The 10000 ms timeout equals JalraTix's default minimum.
				string content = requestHandler.Request(
					uri: JalraTix.ConstructUri(_url,  requestData.url),
					method: requestData.method,
					version: requestData.version, 
					body: null,
					timeout: 10000,
					useGzip: false
					);

				var regionResponse = JsonConvert.DeserializeObject<RegionResponse>(content);
				Regions = regionResponse.regions;
				success = true;
			}
			catch (Exception exp)
			{
				logger.Error(exp, "Failed to ReadSettings from server");
			}
			return success;
		}

		/// <summary>
		/// Returns null before regions are loaded or when no id matches. Otherwise it returns the
		/// first match, using an ordinal comparison.
		/// </summary>
		public RegionData GetRegion(string id)
		{
			if (Regions != null)
			{
				foreach (var regionEntry in Regions)
				{
					if (regionEntry.id == id)
					{
						return regionEntry;
					}
				}
			}
			return null;
		}
	}
}
