// Stand-in for CefSharp's event arguments (not the real browser); see Cef.cs.
using System;

namespace CefSharp
{
	public class AddressChangedEventArgs : EventArgs
	{
		public AddressChangedEventArgs(string address)
		{
			Address = address;
		}

		public string Address { get; }
	}

	public class LoadingStateChangedEventArgs : EventArgs
	{
		public LoadingStateChangedEventArgs(bool isLoading)
		{
			IsLoading = isLoading;
		}

		public bool IsLoading { get; }
	}

	public class FrameLoadStartEventArgs : EventArgs
	{
	}

	public class FrameLoadEndEventArgs : EventArgs
	{
		public FrameLoadEndEventArgs(IFrame frame, string url, int httpStatusCode)
		{
			Frame = frame;
			Url = url;
			HttpStatusCode = httpStatusCode;
		}

		public IFrame Frame { get; }
		public string Url { get; }
		public int HttpStatusCode { get; }
	}

	/// <summary>
	/// Empty here. CefSharp's carries the frame, error code, error text and failed url.
	/// </summary>
	public class LoadErrorEventArgs : EventArgs
	{
	}
}
