/*
 * Checks a settings server for a newer build, downloads the updater to the temp folder and
 * launches it, either in this dialog or after a silent check. All state is static, so the silent
 * path and any window instance share one BackgroundWorker, the fetched update, and the current and
 * result states. PerformState drives the flow: it sets currentState, updates the controls and, for
 * CHECKING or DOWNLOADING, starts the worker. The worker's DoWork branches on currentState and
 * stores the outcome in resultState. When the worker finishes, resultState goes back into
 * PerformState; on the silent path, the window opens only if an update was found.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using NLog;
using PelriZa.Servers;
using PelriZa.Models;
using PelvoZo;

namespace BelriDex.Dialogs
{
    public partial class UpdateWindow : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static string ApplicationId = "DOJO_POWERPOINT_ADD_IN_PC";
        /// <summary>
        /// CANCELED marks a user cancel, so a check that finishes later, or a download that
        /// completes normally, leaves the states as they are.
        /// </summary>
        private enum UpdateState
        {
            CHECKING = 0, NO_UPDATE, HAS_UPDATE, DOWNLOADING, DOWNLOADED, CANCELED, FORCE_UPDATE, CHECK_FAILED, DOWNLOAD_FAILED
        }

        /// <summary>
        /// Name of the updater file; the download writes it to the temp folder and LaunchUpdate
        /// runs it from there.
        /// </summary>
        private const string UPDATE_EXE = "Dojo360Update.exe";

        private static BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// currentState tells Worker_DoWork what to do; resultState holds the worker's outcome for
        /// the completion handlers, which read it after the worker finishes.
        /// </summary>
        private static UpdateState currentState = UpdateState.CHECKING;
        private static UpdateState resultState = UpdateState.CHECKING;
        private static ProductUpdate update = null;
        private static string failMessage;

        /// <summary>
        /// Set when a download finishes (DOWNLOADED) and cleared when a new download starts;
        /// HasUpdate and LaunchUpdate read it.
        /// </summary>
        private static bool launchUpdateOnExit = false;
        private static bool launchUpdateNow = false;
        /// <summary>
        /// When true, CheckUpdates honours a version the user chose to ignore; the window
        /// constructor resets it to false.
        /// </summary>
        private static bool isForceCheck = false;

        private static WebClient webDownloader;

        private static Version appVersion;
        private static string appDirectory;

        public UpdateWindow(Version version, string directory, bool autoLaunch=false)
        {
            InitializeComponent();

            appVersion = version;
            appDirectory = directory;
            launchUpdateNow = autoLaunch;
            isForceCheck = false;

            // The worker must allow cancellation and progress reports, since ReportProgress throws
            // when progress reporting is off.
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;

            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            worker.ProgressChanged += Worker_ProgressChanged;
            Closed += UpdateWindow_Closed;
            prgProgress.IsIndeterminate = true;

            // A state found by an earlier silent check (HAS_UPDATE or FORCE_UPDATE) is shown as
            // is; any other state restarts the check, which PerformState runs on the worker.
            if(currentState != UpdateState.HAS_UPDATE && currentState != UpdateState.FORCE_UPDATE)
                currentState = UpdateState.CHECKING;
            PerformState(currentState);
        }

        /// <summary>
        /// Detaches this instance's handlers from the static worker, so later runs do not call into
        /// a closed window.
        /// </summary>
        private void UpdateWindow_Closed(object sender, EventArgs e)
        {
            worker.DoWork -= Worker_DoWork;
            worker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
            worker.ProgressChanged -= Worker_ProgressChanged;
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Marshals to the UI thread and switches the bar from indeterminate to a 0–100
            // percentage once real progress arrives.
            Dispatcher.Invoke(new Action(() => {
                prgProgress.IsIndeterminate = false;
                prgProgress.Minimum = 0;
                prgProgress.Maximum = 100;
                prgProgress.Value = e.ProgressPercentage;
            }));
        }

        /// <summary>
        /// Starts a check without showing a window; its handlers are removed when it completes, and
        /// the dialog opens only if an update or forced update was found.
        /// </summary>
        public static void AutoCheckUpdate(Version version, string directory, bool autoLaunchUpdate, bool forceCheck)
        {
            isForceCheck = forceCheck;
            appVersion = version;
            appDirectory = directory;
            launchUpdateNow = autoLaunchUpdate;

            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_AutoRunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private static void Worker_AutoRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            worker.DoWork -= Worker_DoWork;
            worker.RunWorkerCompleted -= Worker_AutoRunWorkerCompleted;

            // The check time is recorded and saved whatever the outcome, including a failed check.
            SystemSettings.lastUpdateCheck = DateTime.Now;
            SystemSettings.Save();

            if (resultState == UpdateState.HAS_UPDATE || resultState == UpdateState.FORCE_UPDATE)
            {
                currentState = resultState;
                if (Application.Current != null)
                {
                    Window parent = Application.Current.MainWindow;
                    // If the main window is not active, showing waits for its next Activated
                    // event, which Parent_Activated handles once and then detaches.
                    if (parent.IsActive)
                        showWindow();
                    else 
                        parent.Activated += Parent_Activated;
                }
                else
                {
                    showWindow();
                }
            }
        }

        private static void Parent_Activated(object sender, EventArgs e)
        {
            ((Window)sender).Activated -= Parent_Activated;
            showWindow();
        }

        private static void showWindow()
        {
            var anUpdateWindow = new UpdateWindow(appVersion, appDirectory, launchUpdateNow)
            {
                Owner = Application.Current?.MainWindow
            };
            // Within this code only btnCancel_Click sets DialogResult to true, so closing that way
            // stores the offered version as ignored; a later check with forceCheck true then
            // reports NO_UPDATE for that version.
            var result = anUpdateWindow.ShowDialog();
            if (result == true)
                UserSettings.IgnoreVersionUpdate = update.version.ToString();
        }

        /// <summary>
        /// True after a finished download, until the next download starts.
        /// </summary>
        public static bool HasUpdate {  get { return launchUpdateOnExit; } }

        public static void LaunchUpdate()
        {
            if (launchUpdateOnExit)
            {
                // updateCommand holds Base64 text, decoded as ASCII into the updater's command
                // line; the quoted [UPDATE_FILE] placeholder is removed and [WORK_PATH] becomes
                // the app directory.
                var arguments = System.Text.ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(update.updateCommand));
                Process updateProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = Path.GetTempPath() + UPDATE_EXE,
                        Arguments = arguments.Replace(@"""[UPDATE_FILE]""", "").Replace("[WORK_PATH]", appDirectory),
                        WorkingDirectory = appDirectory
                    }
                };
                updateProcess.Start();
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            PerformState(resultState);
        }

        /// <summary>
        /// Runs on the worker thread; only CHECKING and DOWNLOADING do any work, and every other
        /// state leaves the results unchanged.
        /// </summary>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            switch (currentState)
            {
                case UpdateState.CHECKING:
                    CheckUpdates(e);
                    break;
                case UpdateState.DOWNLOADING:
                    DownloadUpdate(e);
                    break;
            }
        }

        private static void CheckUpdates(DoWorkEventArgs e)
        {
            // Without a SettingsServer instance no request is made, and the sign-in message
            // becomes the failure text.
            if (SettingsServer.Instance != null)
            {
                update = SettingsServer.Instance.GetUpdates(ApplicationId);
                // If the user cancelled while the request ran, the states stay at CANCELED and the
                // fetched result is not evaluated.
                if (currentState != UpdateState.CANCELED)
                {
                    if (update == null)
                    {
                        resultState = currentState = UpdateState.CHECK_FAILED;
                        failMessage = Translations.UpdateCheckFailed_Unknown;
                        return;
                    }

                    // The minimum-version test comes first, so an ignored version can never
                    // suppress a forced update.
                    if (update.minimumRequiredVersion.MustUpdate(appVersion))
                    {
                        resultState = currentState = UpdateState.FORCE_UPDATE;
                        return;
                    }

                    if (update.version.ShouldUpdate(appVersion))
                    {
                        // An ignored version is skipped only on a check with forceCheck true; a
                        // check started from the window constructor offers it anyway.
                        if (isForceCheck && UserSettings.IgnoreVersionUpdate == update.version.ToString())
                        {
                            resultState = currentState = UpdateState.NO_UPDATE;
                        }
                        else
                        {
                            resultState = currentState = UpdateState.HAS_UPDATE;
                        }
                        return;
                    }

                    resultState = currentState = UpdateState.NO_UPDATE;
                }
            }
            else
            {
                resultState = currentState = UpdateState.CHECK_FAILED;
                failMessage = Translations.MustBeSignedInToUpdateMessage;
            }
        }

        private static void DownloadUpdate(DoWorkEventArgs e)
        {
            try
            {
                webDownloader = new WebClient();
                var fileName = Path.GetTempPath() + UPDATE_EXE;
                webDownloader.DownloadProgressChanged += WebDownloader_DownloadProgressChanged;
                Exception downloadError = null;
                // DownloadFileAsync returns at once, so this event blocks the worker thread until
                // the completion callback fires, keeping the worker busy until the download ends.
                var downloadDone = new ManualResetEvent(false);
                // A cancelled download is recorded with no error.
                webDownloader.DownloadFileCompleted += (s, a) => { downloadError = a.Cancelled ? null : a.Error; downloadDone.Set(); };
                webDownloader.DownloadFileAsync(new Uri(update.updateFileUrl), fileName);
                downloadDone.WaitOne();
                webDownloader.DownloadProgressChanged -= WebDownloader_DownloadProgressChanged;
                // Errors reach the catch below, and so become DOWNLOAD_FAILED, only when the user
                // has not cancelled.
                if (downloadError != null && currentState != UpdateState.CANCELED)
                    throw downloadError;
                if (currentState != UpdateState.CANCELED)
                    resultState = currentState = UpdateState.DOWNLOADED;
            }
            catch(Exception ex)
            {
                logger.Error(ex, "DownloadUpdate error");
                resultState = currentState = UpdateState.DOWNLOAD_FAILED;
            }
        }

        private static void WebDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Forwards download percentages through the worker so that Worker_ProgressChanged can
            // update the bar.
            worker.ReportProgress(e.ProgressPercentage);
        }


        /// <summary>
        /// currentState is set before any RunWorkerAsync call so that Worker_DoWork picks the
        /// matching branch; the header and logo stay hidden unless the state offers an update.
        /// </summary>
        private void PerformState(UpdateState newState)
        {
            currentState = newState;
            txtHeader.Visibility = Visibility.Collapsed;
            imgLogo.Visibility = Visibility.Collapsed;
            switch (newState)
            {
                case UpdateState.CHECKING:
                    btnUpdate.Visibility = Visibility.Collapsed;
                    txtMessage.Text = Translations.UpdatePrompt;
                    worker.RunWorkerAsync();
                    prgProgress.Visibility = Visibility.Visible;
                    break;
                case UpdateState.NO_UPDATE:
                    btnUpdate.Visibility = Visibility.Collapsed;
                    txtMessage.Text = Translations.NoUpdate;
                    prgProgress.Visibility = Visibility.Collapsed;
                    break;
                case UpdateState.FORCE_UPDATE:
                    btnUpdate.Visibility = Visibility.Visible;
                    txtMessage.Text = Translations.ForceUpdatePrompt;
                    txtHeader.Visibility = Visibility.Visible;
                    imgLogo.Visibility = Visibility.Visible;
                    prgProgress.Visibility = Visibility.Collapsed;
                    break;
                case UpdateState.HAS_UPDATE:
                    btnUpdate.Visibility = Visibility.Visible;
                    txtMessage.Text = Translations.UpdatePrompt;
                    txtHeader.Visibility = Visibility.Visible;
                    imgLogo.Visibility = Visibility.Visible;
                    prgProgress.Visibility = Visibility.Collapsed;
                    break;
                case UpdateState.DOWNLOADING:
                    btnUpdate.Visibility = Visibility.Collapsed;
                    txtMessage.Text = Translations.DownloadUpdateWaitMessage;
                    prgProgress.Visibility = Visibility.Visible;
                    launchUpdateOnExit = false;
                    worker.RunWorkerAsync();
                    break;
                case UpdateState.DOWNLOADED:
                    btnUpdate.Visibility = Visibility.Collapsed;
                    txtMessage.Text = Translations.AfterDownload;
                    launchUpdateOnExit = true;
                    btnCancel.Content = Translations.Close;
                    prgProgress.Visibility = Visibility.Collapsed;
                    // With auto-launch on, the updater starts and the application shuts down right
                    // after the download.
                    if (launchUpdateNow)
                    {
                        LaunchUpdate();
                        Application.Current?.Shutdown();
                    }
                    break;
                // Both failure states show failMessage and turn the cancel button into a close
                // button.
                case UpdateState.CHECK_FAILED:
                case UpdateState.DOWNLOAD_FAILED:
                    btnUpdate.Visibility = Visibility.Collapsed;
                    prgProgress.Visibility = Visibility.Collapsed;
                    txtMessage.Text = failMessage;
                    btnCancel.Content = Translations.Close;
                    break;
            }
        }

        /// <summary>
        /// Cancels any running download and marks CANCELED so that a pending worker result is not
        /// applied; DialogResult true makes showWindow record the version as ignored.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            webDownloader?.CancelAsync();
            currentState = UpdateState.CANCELED;
            this.DialogResult = true;
            Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Choosing to update clears any ignored version before the download starts.
            UserSettings.IgnoreVersionUpdate = null;
            PerformState(UpdateState.DOWNLOADING);
        }
    }
}
