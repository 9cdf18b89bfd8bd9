/*
 * Shows the about dialog with labels for the app version, the UI language and the selected region,
 * a link that opens a web page in the default browser, and a button that opens the update dialog
 * modally. The constructor stores the version, directory and auto-launch flag in static fields,
 * and the button handler later passes them to UpdateWindow. Once that dialog closes, the public
 * static ShutdownRequest is set from UpdateWindow.HasUpdate, so it can be read after this window
 * is done.
 */
using System.Diagnostics;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Navigation;
using PelriZa.Servers;

namespace BelriDex.Dialogs
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow
		: Window
	{
		#region Variables
		public static bool ShutdownRequest = false;
		public static System.Version appVersion;
		public static string appDirectory;
		private static bool launchUpdateNow = false;
		#endregion

		public AboutWindow(System.Version version, string directory, bool autoLaunchUpdate = false)
		{
			InitializeComponent();

			appVersion = version;
			appDirectory = directory;
			launchUpdateNow = autoLaunchUpdate;
			// Reset on every new window so a value left by an earlier instance does not carry
			// over.
			ShutdownRequest = false;

			// The empty string fills the first format argument and the version fills the second.
			lblVersion.Content = string.Format(Translations.VersionX, string.Empty, appVersion.ToString());

			string actualLanguage;
			// A neutral culture such as "fr" shows its own name; a specific one such as "fr-CA"
			// shows its parent's name ("fr"), so only the language is shown.
			if (Thread.CurrentThread.CurrentUICulture.IsNeutralCulture)
				actualLanguage = Thread.CurrentThread.CurrentUICulture.NativeName;
			else
				actualLanguage = Thread.CurrentThread.CurrentUICulture.Parent.NativeName;
			lblLanguage.Content = string.Format(Translations.LanguageX, string.Empty, actualLanguage);

			lblRegion.Content = string.Format(Translations.RegionX, string.Empty, RegionsServer.SelectedRegion.DisplayName);
		}

		private void lnkLorvonia_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start("https://www.vendor-site.example");
			// Marking the event handled stops the Hyperlink from also trying to navigate by
			// itself.
			e.Handled = true;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			UpdateWindow updater = new UpdateWindow(appVersion, appDirectory, launchUpdateNow);
			updater.ShowDialog();
			// ShowDialog blocks until the update window closes, so HasUpdate is read only after it
			// has finished.
			ShutdownRequest = UpdateWindow.HasUpdate;
		}
	}
}
