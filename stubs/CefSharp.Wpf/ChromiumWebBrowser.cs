// Stand-in for CefSharp.Wpf (not the real browser control): an empty WPF control, named in XAML, that renders
// nothing. Load hands the address to its browser (CefSharp.Internals.Navigator), which raises the events on the
// browser's own thread, as the real control does.
using System;
using System.Windows.Controls;
using CefSharp.Internals;

namespace CefSharp.Wpf
{
	public class ChromiumWebBrowser : Control, IWebBrowser
	{
		readonly Navigator navigator;

		public ChromiumWebBrowser()
		{
			navigator = new Navigator(this);
		}

		public IContextMenuHandler MenuHandler { get; set; }
		public IRequestHandler RequestHandler { get; set; }
		public ILifeSpanHandler LifeSpanHandler { get; set; }
		public IFocusHandler FocusHandler { get; set; }
		public ILoadHandler LoadHandler { get; set; }

		public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged
		{
			add { navigator.LoadingStateChanged += value; }
			remove { navigator.LoadingStateChanged -= value; }
		}

		public void Load(string url) => navigator.Load(url);

		public IBrowser GetBrowser() => navigator;
	}

	public class CefSettings : CefSettingsBase
	{
	}
}
