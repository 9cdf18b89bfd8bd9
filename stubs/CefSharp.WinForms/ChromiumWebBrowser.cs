// Stand-in for CefSharp.WinForms (not the real browser control): an empty WinForms control that renders nothing.
// Its browser (CefSharp.Internals.Navigator) loads the address given at creation once the control has its window,
// and raises the events on the browser's own thread, as the real control does.
using System;
using System.Windows.Forms;
using CefSharp.Internals;

namespace CefSharp.WinForms
{
	public class ChromiumWebBrowser : Control, IWebBrowser
	{
		readonly Navigator navigator;
		readonly string address;
		bool started;

		public ChromiumWebBrowser(string address)
		{
			this.address = address;
			navigator = new Navigator(this);
		}

		public IContextMenuHandler MenuHandler { get; set; }
		public IRequestHandler RequestHandler { get; set; }
		public IKeyboardHandler KeyboardHandler { get; set; }
		public ILoadHandler LoadHandler { get; set; }

		public event EventHandler<AddressChangedEventArgs> AddressChanged
		{
			add { navigator.AddressChanged += value; }
			remove { navigator.AddressChanged -= value; }
		}

		public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged
		{
			add { navigator.LoadingStateChanged += value; }
			remove { navigator.LoadingStateChanged -= value; }
		}

		public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd
		{
			add { navigator.FrameLoadEnd += value; }
			remove { navigator.FrameLoadEnd -= value; }
		}

		public event EventHandler<LoadErrorEventArgs> LoadError
		{
			add { navigator.LoadError += value; }
			remove { navigator.LoadError -= value; }
		}

		/// <summary>The first load is posted, so handlers and events set right after the control is added are in place
		/// (the real browser is created asynchronously too).</summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (started)
				return;
			started = true;
			BeginInvoke(new Action(() => navigator.Load(address)));
		}

		protected override void Dispose(bool disposing)
		{
			navigator.StopLoad();
			base.Dispose(disposing);
		}
	}

	public class CefSettings : CefSettingsBase
	{
	}
}
