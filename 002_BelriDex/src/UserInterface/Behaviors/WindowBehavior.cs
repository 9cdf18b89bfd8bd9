using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace BelriDex.UserInterface.Behaviors
{
	public static class WindowBehavior
	{
		/// <summary>
		/// The window that dialogs are owned by while it is set and visible (008's polling window
		/// sets it while open); otherwise the application's main window.
		/// </summary>
		public static Window SetParentWindow { get; set; }

		/// <summary>
		/// Gives the dialog an owner: SetParentWindow, else the application's main window, else
		/// (inside a host program with no WPF application) the host process's main window handle.
		/// Returns false when no owner could be set.
		/// </summary>
		public static bool TrySetOwner(Window window)
		{
			if (window == null)
				return false;
			try
			{
				Window owner = SetParentWindow;
				if (owner == null || !owner.IsVisible)
					owner = Application.Current?.MainWindow;
				if (owner != null && owner != window && owner.IsVisible)
				{
					window.Owner = owner;
					return true;
				}
				IntPtr host = Process.GetCurrentProcess().MainWindowHandle;
				if (host != IntPtr.Zero)
				{
					new WindowInteropHelper(window).Owner = host;
					return true;
				}
			}
			catch (InvalidOperationException)
			{
			}
			return false;
		}
	}
}
