/*
 * A single-instance WPF debug window that shows live log entries and lets the user read log files,
 * change the saved debug mode and log level, abort the polling server, and zip the logs.
 * ShowWindow builds the window when needed, replays entries already in DebugWindowTarget.LogQueue,
 * then shows it. New entries arrive through DebugWindowTarget.NewLogEntry and are posted through
 * the static UIContext to the UI thread, where AddLogMessage appends them to ActiveLog. SetLog
 * shows either pnlLog, holding this process's live entries, or pnlLog2, holding text read from a
 * log file; fromAddin decides which tab is the live one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;

using DojoPolling;
using Microsoft.Win32;
using NLog;
using PelvoZo;
using BelriDex.Utilities.Logging;
using LanbeRo;

namespace BelriDex.Dialogs
{
    public partial class DebugWindow : Window
    {
        #region "Variables"

        /// <summary>
        /// The one window ShowWindow reuses; it is replaced once its presentation source is gone or
        /// disposed.
        /// </summary>
        private static DebugWindow _instance = null;
        private bool isDisposed = false;
        /// <summary>
        /// True when opened from the add-in; this swaps which of the dashboard and add-in tabs
        /// shows the live collection and which reads a file.
        /// </summary>
        private bool fromAddin;

        /// <summary>
        /// Overwritten by each new instance's constructor and used to post incoming log entries to
        /// the UI thread.
        /// </summary>
        public static SynchronizationContext UIContext;
        #endregion
        #region "Constructor"
        public ObservableCollection<LogData> ActiveLog { get; set; }

        public static void ShowWindow(SynchronizationContext context, bool fromAddin)
        {
            // A closed WPF window cannot be shown again, so a new instance is built when there is
            // none or its presentation source is missing or disposed.
            if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed == true)
            {
                _instance = new DebugWindow(context);
                _instance.fromAddin = fromAddin;
                // Must come after fromAddin is set, since SetLog reads it; tab 1 when from the
                // add-in and tab 0 otherwise both show the live pnlLog.
                _instance.SetLog(fromAddin ? 1 : 0);
                // Replays entries logged before this window existed, iterating over a copied list
                // rather than the queue itself.
                foreach (string m in DebugWindowTarget.LogQueue.ToList())
                {
                    _instance.AddLogMessage(m);
                }
            }
            _instance.Show();
            _instance.Activate();
        }

        public static void CloseWindow()
        {
            if (_instance != null)
            {
                // Only a window still backed by a live presentation source is closed; otherwise
                // there is nothing to do.
                if (PresentationSource.FromVisual(_instance) != null && PresentationSource.FromVisual(_instance).IsDisposed == false)
                {
                    _instance.Close();
                }
            }
        }

        private void updateStatus()
        {
            lblThreadCount.Content = "Thread Count: " + Process.GetCurrentProcess().Threads.Count.ToString();
            // Integer division truncates, so a working set of 157286400 bytes shows as 150 MB.
            lblMemorySize.Content = "Memory Usage: " + (Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024).ToString() + " MB";
        }

        private DebugWindow(SynchronizationContext context)
        {
            ActiveLog = new ObservableCollection<LogData>();
            InitializeComponent();
            DebugWindowTarget.NewLogEntry += DebugWindowTarget_NewLogEntry;
            UIContext = context;
            // The saved setting, not DebugMode, which is also on under the temporary -debug switch.
            chkDebugMode.IsChecked = SystemSettings.debugMode;
            if (SystemSettings.LogLevel == LogLevel.Debug)
                itemDebug.IsSelected = true;
            else if (SystemSettings.LogLevel == LogLevel.Trace)
                itemTrace.IsSelected = true;
            else
                itemInfo.IsSelected = true;
        }

        #endregion
        #region "event handlers"
        private void AddLogMessage(string message)
        {
            var source = PresentationSource.FromVisual(this);
            // Window_Closed sets isDisposed, so entries posted after the window closes are
            // dropped.
            if (isDisposed == false)
            {
                // Measured before the add, so the view keeps following new entries only when the
                // offset plus Height equals ScrollableHeight at that moment.
                bool scrollToEnd = scrLog.VerticalOffset + scrLog.Height == scrLog.ScrollableHeight;
                ActiveLog.Add(new LogData(message));
                if (scrollToEnd)
                    scrLog.ScrollToEnd();
            }
        }

        private void DebugWindowTarget_NewLogEntry(string newLogEntry)
        {
            // Post queues the add on the UI context asynchronously; when UIContext is null the
            // entry is silently skipped.
            UIContext?.Post(_ =>
            {
                AddLogMessage(newLogEntry);
            }, null);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            isDisposed = true;
        }

        private void btnDashboardLog_Click(object sender, RoutedEventArgs e)
        {
            SetLog(0);
        }
        private void btnAddInLog_Click(object sender, RoutedEventArgs e)
        {
            SetLog(1);
        }

        private void btnLoginLog_Click(object sender, RoutedEventArgs e)
        {
            SetLog(2);
        }

        /// <summary>
        /// 0 is the dashboard log, 1 the add-in log and 2 the login log; both panels are hidden and
        /// all buttons unchecked first, so any other value leaves nothing shown.
        /// </summary>
        private void SetLog(int log)
        {
            pnlLog.Visibility = Visibility.Hidden;
            pnlLog2.Visibility = Visibility.Hidden;
            btnDashboardLog.IsChecked = false;
            btnAddInLog.IsChecked = false;
            btnLoginLog.IsChecked = false;
            switch (log)
            {
                case 0:
                    btnDashboardLog.IsChecked = true;
                    if (fromAddin)
                    {
                        pnlLog2.Visibility = Visibility.Visible;
                        // Read once each time the tab is chosen, so this text is a snapshot and
                        // does not update as the file grows.
                        txtLog2.Text = ReadSharedText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll\\log.txt");
                    }
                    else
                    {
                        pnlLog.Visibility = Visibility.Visible;
                    }
                    break;
                case 1:
                    btnAddInLog.IsChecked = true;
                    if (fromAddin)
                    {
                        pnlLog.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        pnlLog2.Visibility = Visibility.Visible;
                        txtLog2.Text = ReadSharedText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll\\addinlog.txt");
                    }
                    break;
                case 2:
                    // The login log is always file-based, whichever side opened the window.
                    btnLoginLog.IsChecked = true;
                    pnlLog2.Visibility = Visibility.Visible;
                    txtLog2.Text = ReadSharedText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll\\login.txt");
                    break;
            }

            // Thread count and memory are refreshed on every tab switch as well as by the refresh
            // button.
            this.updateStatus();
        }


        private static string ReadSharedText(string path)
        {
            // FileShare.ReadWrite lets the file be read while a logger still holds it open for
            // writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                // Reads the whole file into memory; a missing file makes the FileStream
                // constructor throw.
                return reader.ReadToEnd();
            }
        }

        private void chkDebugMode_Checked(object sender, RoutedEventArgs e)
        {
            // Bound to both Checked and Unchecked, so it saves on every toggle; the constructor's
            // preselect writes back the saved value unchanged.
            SystemSettings.debugMode = chkDebugMode.IsChecked.GetValueOrDefault(false);
            SystemSettings.Save();
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            PollingServer.Instance.Abort();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ActiveLog.Clear();
        }

        private void grdLog_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Shows the selected row's details; with no LogData selected the text is cleared to
            // null.
            txtDescription.Text = (grdLog.SelectedItem as LogData)?.details;
        }

        private void cbologLevel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Each item is checked separately and saved on its own; the constructor's preselection
            // also lands here and saves the value it just read.
            if (itemInfo.IsSelected)
            {
                SystemSettings.LogLevel = LogLevel.Info;
                SystemSettings.Save();
            }
            if (itemDebug.IsSelected)
            {
                SystemSettings.LogLevel = LogLevel.Debug;
                SystemSettings.Save();
            }
            if (itemTrace.IsSelected)
            {
                SystemSettings.LogLevel = LogLevel.Trace;
                SystemSettings.Save();
            }
        }

        private void btnZipLogs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            saveFileDialog.FileName = "logs";
            saveFileDialog.DefaultExt = ".zip";
            // The filter's only pattern is *.zip despite its label.
            saveFileDialog.Filter = "Log files (.log)|*.zip";

            // Show save file dialog box
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                string filename = saveFileDialog.FileName;
                // ZipArchiveMode.Create needs a file that does not yet exist, so any file the user
                // chose to overwrite is removed first; File.Delete does nothing when it is absent.
                File.Delete(filename);
                using (ZipArchive zip = ZipFile.Open(filename, ZipArchiveMode.Create))
                {
                    // The archives folder is added recursively with every entry under an archives
                    // prefix.
                    CreateEntryFromDirectory(zip, LogModule.GetLogDirectory + @"\archives", "archives");
                    ZipEntry(zip, LogModule.GetLoginFile);
                    ZipEntry(zip, LogModule.GetMainFile);
                    ZipEntry(zip, LogModule.GetAddinFile);
                }
            }
        }

        private void ZipEntry(ZipArchive archive, string filename)
        {
            // The entry is named after the bare file name, and the source is opened with
            // FileShare.ReadWrite so a log still held by a writer can be copied.
            ZipArchiveEntry entry = archive.CreateEntry(filename);
            using (FileStream source = new FileStream(LogModule.GetLogDirectory + @"\" + filename, FileMode.Open,FileAccess.Read,FileShare.ReadWrite))
            {
                Stream destinationStream = entry.Open();
                source.CopyTo(destinationStream);
                // In Create mode only one entry may be open at a time, so the entry stream is
                // closed before the next CreateEntry.
                destinationStream.Close();
            }
        }

        /// <summary>
        /// Builds each entry path from entryName plus the last part of sourceName, recursing into
        /// directories; a file archives\old\a.log found from entryName "archives" becomes entry
        /// archives\old\a.log.
        /// </summary>
        public static void CreateEntryFromAny(ZipArchive archive, string sourceName, string entryName = "")
        {
            string fileName = Path.GetFileName(sourceName);
            if (File.GetAttributes(sourceName).HasFlag(FileAttributes.Directory))
            {
                CreateEntryFromDirectory(archive, sourceName, Path.Combine(entryName, fileName));
            }
            else
            {
                archive.CreateEntryFromFile(sourceName, Path.Combine(entryName, fileName), CompressionLevel.Fastest);
            }
        }
        public static void CreateEntryFromDirectory(ZipArchive archive, string sourceDirName, string entryName = "")
        {
            // Files are added before subdirectories; an empty directory produces no entry at all.
            foreach (string fileOrDirPath in Directory.GetFiles(sourceDirName).Concat(Directory.GetDirectories(sourceDirName)).ToArray())
            {
                CreateEntryFromAny(archive, fileOrDirPath, entryName);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.updateStatus();
        }

        #endregion
    }
}
