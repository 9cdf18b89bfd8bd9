/*
 * Shows one shared status window for server connection loss. It has three views: a modal
 * disconnected prompt with a Retry button, a non-modal reconnecting spinner, and a recovered
 * message that closes itself after five seconds. Every static entry point gets the window through
 * getInstance. That call reuses the live window or builds a new one, and it cancels any pending
 * auto-close first. The private Display methods change only the banner style, the text, the footer
 * and the spinner on that one window.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;

namespace BelriDex.Dialogs
{
    /// <summary>
    /// Interaction logic for ConnectionWarningWindow.xaml
    /// </summary>
    public partial class ConnectionWarningWindow : LorvoniaWindow
    {
        /// <summary>
        /// The shared window. getInstance replaces it whenever it has no live presentation source,
        /// for example when it was never shown or is already closed, because a closed WPF window
        /// cannot be shown again.
        /// </summary>
        private static ConnectionWarningWindow _instance = null;
        /// <summary>
        /// Token for the auto-close that Reestablished schedules. getInstance cancels it so that a
        /// message shown later is not closed by the earlier five-second timer.
        /// </summary>
        private static CancellationTokenSource cancelSource = null;

        private static ConnectionWarningWindow getInstance()
        {
            if(cancelSource != null)
                cancelSource.Cancel();
                
            if (_instance == null || System.Windows.PresentationSource.FromVisual(_instance) == null || System.Windows.PresentationSource.FromVisual(_instance).IsDisposed)
            {
                Console.Write("Creating new window instance");
                _instance = new ConnectionWarningWindow();
            }
            return _instance;
        }

        public static void Terminate()
        {
            if (_instance != null && System.Windows.PresentationSource.FromVisual(_instance) != null && !System.Windows.PresentationSource.FromVisual(_instance).IsDisposed)
            {
                _instance.Close();
                _instance = null;
            }
        }
        public static bool? ShowDisconnected() {
            var connectionWarning = getInstance();
            connectionWarning.DisplayDisconnected("Connection to servers was lost.\n Would you like to try and reconnect?");
            // ShowDialog throws on a window that is already visible, so a window left open by
            // ShowReconnecting or Reestablished is hidden first.
            connectionWarning.Hide();
            bool? result = connectionWarning.ShowDialog();
            // The result is true only through btnRetry_Click. Setting DialogResult also closes the
            // window, so ShowReconnecting gets a new instance from getInstance.
            if(result == true)
                ShowReconnecting();
                
            return result;
        }

        public static void ShowReconnecting() {
            var connectionWarning = getInstance();
            connectionWarning.DisplayReconnecting("Connection to servers was lost.\n Attempting to reconnect...");
            connectionWarning.Show();
        }

        /// <summary>
        /// The close is posted back to context after the delay, so the caller passes the UI
        /// thread's SynchronizationContext; with a null context the message stays open.
        /// </summary>
        public static void Reestablished(SynchronizationContext context) {
            var connectionWarning = getInstance();
            connectionWarning.DisplayReconnected("Connection to servers has been recovered.");
            connectionWarning.Show();

            cancelSource = new CancellationTokenSource();
            // If the token is cancelled before the 5000 ms delay ends, the continuation never
            // runs. The posted lambda closes the captured window rather than _instance, and it
            // returns early when that window is already closed.
            Task.Delay(5000).ContinueWith((_) =>
            {
                context?.Post(nothing =>
                {
                    if (connectionWarning == null || System.Windows.PresentationSource.FromVisual(connectionWarning) == null || System.Windows.PresentationSource.FromVisual(connectionWarning).IsDisposed)
                        return;

                    connectionWarning?.Close();
                }, null);
            }, cancelSource.Token);
        }


        private ConnectionWarningWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Puts the window at the top-left corner of the screen, coordinates (0,0).
        /// </summary>
        protected void SetDefaultLocation()
        {
            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            Left = 0;
            Top = 0;
        }

        private void DisplayReconnected(string message) {
            lblWarning.Style = FindResource("SuccessBlock") as Style;
            lblDescription.Text = message;
            pnlFooter.Visibility = System.Windows.Visibility.Collapsed;
            prgSpinner.Visibility = Visibility.Collapsed;
        }

        private void DisplayReconnecting(string message) {
            lblWarning.Style = FindResource("WarningBlock") as Style;
            lblDescription.Text = message;
            pnlFooter.Visibility = System.Windows.Visibility.Collapsed;
            prgSpinner.Visibility = Visibility.Visible;
        }

        private void DisplayDisconnected(string message) {
            lblWarning.Style = FindResource("ErrorBlock") as Style;
            lblDescription.Text = message;
            btnRetry.Visibility = Visibility.Visible;
            btnRetry.IsEnabled = true;
            btnClose.IsEnabled = true;
            pnlFooter.Visibility = Visibility.Visible;
            prgSpinner.Visibility = Visibility.Collapsed;
        }


        private void btnRetry_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Makes ShowDialog in ShowDisconnected return true, which then switches to the
            // reconnecting view.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// True while the shared window is loaded; false once Terminate has cleared _instance.
        /// </summary>
        public static bool IsShowing() {
            if(_instance != null && _instance.IsLoaded)
                return true;
            return false;
        }
    }
}
