// Stand-in for CefSharp (not the real Chromium browser): nothing is rendered and no Chromium runs. A browser here
// fetches its pages over HTTP, follows redirects, keeps the cookies in the global cookie manager and raises the
// browser's events and handler calls in a browser's order (CefSharp.Internals.Navigator). Only the members that this
// product calls are present; cookies live in memory, not in CachePath, and no log file is written.
using System;
using CefSharp.Internals;

namespace CefSharp
{
	public static class Cef
	{
		static readonly CookieManager cookieManager = new CookieManager();
		static bool initialized;

		internal static bool IsShutDown { get; private set; }

		/// <summary>As with the real browser, once per process.</summary>
		public static bool Initialize(CefSettingsBase settings)
		{
			if (initialized)
				throw new InvalidOperationException("Cef can only be initialized once per process.");
			initialized = true;
			return true;
		}

		/// <summary>Stops every browser's loading; no browser loads afterwards.</summary>
		public static void Shutdown() => IsShutDown = true;

		public static ICookieManager GetGlobalCookieManager() => cookieManager;
	}

	public abstract class CefSettingsBase
	{
		public string LogFile { get; set; }
		public LogSeverity LogSeverity { get; set; }
		public string CachePath { get; set; }

		/// <summary>Nothing is rendered here, off screen or on.</summary>
		public void SetOffScreenRenderingBestPerformanceArgs() { }
	}

	public enum LogSeverity { Info }
}
