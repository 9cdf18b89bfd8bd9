/*
 * Settings dialog with PowerPoint, Anywhere, Admin and About tabs, editing the object returned by
 * UserSettings.Copy(). Each Display method fills its tab's controls from that object and from the
 * static SystemSettings and RegionsServer. Each Set method reads the same controls back, mapping
 * combo indexes and radio buttons to enum and bool values. Save runs all three Set methods and
 * passes the object to UserSettings.ApplyUserSettings; Cancel only closes. Optional callbacks let
 * the caller push the current PowerPoint values to existing slides, and the static fields carry
 * update-check state out of the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Collections.Generic;

using ValvoTia;
using PelvoZo;
using PelriZa;
using PelriZa.Servers;

namespace BelriDex.Dialogs
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Callback type for the two Apply to all buttons; it receives userSettings after
        /// SetPowerPointSettings has run.
        /// </summary>
        public delegate void ApplySettings(UserSettings.InternalUserSettings settings);

        /// <summary>
        /// Set from UpdateWindow.HasUpdate after the check-updates dialog closes, for code outside
        /// the dialog to read.
        /// </summary>
        public static bool ShutdownRequest = false;
        public static Version appVersion;
        public static string appDirectory;
        /// <summary>
        /// True when the PowerPoint tab is hidden; it is passed on to UpdateWindow.
        /// </summary>
        private static bool launchUpdateNow = false;

        /// <summary>
        /// Working settings object. Its edits reach UserSettings.ApplyUserSettings only through
        /// btnSave_Click.
        /// </summary>
        private UserSettings.InternalUserSettings userSettings;
        private ApplySettings applySlideChartSettings;
        private ApplySettings applyCountdownSettings;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public SettingsWindow(Version version, string directory, bool showPowerPoint, bool showAnywhere, ApplySettings slideChart = null, ApplySettings countdown = null)
        {
            this.InitializeComponent();
            
            appVersion = version;
            appDirectory = directory;
            launchUpdateNow = !showPowerPoint;

            userSettings = UserSettings.Copy();

            // Only the first shown tab is selected: PowerPoint, then Anywhere, and Admin when
            // neither is shown.
            tabPowerPoint.Visibility = (showPowerPoint) ? Visibility.Visible : Visibility.Collapsed;
            tabAnywhere.Visibility = (showAnywhere) ? Visibility.Visible : Visibility.Collapsed;
            if (showPowerPoint)
                tabPowerPoint.IsSelected = true;
            else if (showAnywhere)
                tabAnywhere.IsSelected = true;
            else
                tabAdmin.IsSelected = true;

            // A missing callback hides its Apply to all button, so the click handlers never see it
            // unset from a visible button.
            if (slideChart != null)
                applySlideChartSettings = slideChart;
            else
                btnApplyAll_SlideChart.Visibility = Visibility.Collapsed;

            if (countdown != null)
                applyCountdownSettings = countdown;
            else
                btnApplyAll_Countdown.Visibility = Visibility.Collapsed;

            this.DisplayAnywhereSettings();
            this.DisplayPowerPointSettings();
            this.DisplayAdminSettings();

            // A specific culture reports its parent's name, so en-US shows the native name of en.
            var culture = System.Threading.Thread.CurrentThread.CurrentUICulture.IsNeutralCulture
                ? System.Threading.Thread.CurrentThread.CurrentUICulture.NativeName
                : System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.NativeName;
            // The format arguments are an empty string, the version, the UI language name and the
            // selected region's display name.
            lblAboutLine1.Content = string.Format(Translations.AboutLine1, string.Empty, version.ToString(), culture, RegionsServer.SelectedRegion.DisplayName);

            BelriDex.UserInterface.Behaviors.WindowBehavior.TrySetOwner(this);
        }

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            
        } 

        public void DisplayAdminSettings()
        {

            // The region can be changed only while no account is signed in; the warning label
            // shows whenever the combo is disabled, and an empty or null region list also disables
            // it.
            cboRegion.IsEnabled = (AuthenticationModule.MyAccount == null);
            chkDefaultTab.IsChecked = SystemSettings.makeEchoPollDefaultTab;
            lblRegionWarning.Visibility = (cboRegion.IsEnabled ? Visibility.Collapsed : Visibility.Visible);
            if(RegionsServer.Instance.Regions == null || RegionsServer.Instance.Regions.Count == 0)
            {
                cboRegion.IsEnabled = false;
                lblRegionWarning.Visibility = Visibility.Visible;
            }
            else
            {
                cboRegion.ItemsSource = RegionsServer.Instance.Regions;
                cboRegion.DisplayMemberPath = "DisplayName";
                // The combo's value is the region Id, which SetAdminSettings reads back as a
                // string.
                cboRegion.SelectedValuePath = "Id";
                if (RegionsServer.SelectedRegion != null)
                    cboRegion.SelectedValue = RegionsServer.SelectedRegion.id;
            }
            chkAutoUpdate.IsChecked = userSettings.autoUpdateCheck;
        }

        public void SetAdminSettings()
        {
            // With no region selected, the current region is left as it is. Otherwise the matching
            // region is looked up and also stored as JSON in SystemSettings.currentRegion.
            if (cboRegion.SelectedValue != null) {
                RegionsServer.SelectedRegion = RegionsServer.Instance.GetRegion((string)cboRegion.SelectedValue);
                SystemSettings.currentRegion = Newtonsoft.Json.JsonConvert.SerializeObject(RegionsServer.SelectedRegion);
            }
            
            SystemSettings.makeEchoPollDefaultTab = chkDefaultTab.IsChecked.GetValueOrDefault();
            userSettings.autoUpdateCheck = chkAutoUpdate.IsChecked.GetValueOrDefault();
            // Saves only SystemSettings here; autoUpdateCheck sits in userSettings and is applied
            // in btnSave_Click.
            SystemSettings.Save();
        }

        public void DisplayAnywhereSettings() 
        {
            // Anywhere index order is 0 after polling, 1 during polling, 2 anything else, read
            // back as HIDE; the PowerPoint combo uses a different order.
            if (userSettings.resultsDisplayAW == TWResultDisplay.AFTER_POLLING)
                cboShowChartAW.SelectedIndex = 0;
            else if (userSettings.resultsDisplayAW == TWResultDisplay.DURING_POLLING)
                cboShowChartAW.SelectedIndex = 1;
            else
                cboShowChartAW.SelectedIndex = 2;

            // For both combos index 0 means the first option: send results, and show counts rather
            // than percentages.
            cboSendResultsAW.SelectedIndex = (userSettings.sendChartsToParticipantsAW) ? 0 : 1;
            cboChartValuesAW.SelectedIndex = (userSettings.chartValueFormatAW == ChartValueFormat.COUNT) ? 0 : 1;

            chkSendScreenshots.IsChecked = userSettings.sendScreenshotToParticipantsAW;

            txtAnswerCount.Text = userSettings.defaultAnswerChoicesAW.ToString();
            txtCorrectPointsAW.Text = userSettings.correctPointsAW.ToString();
            txtSecondsAW.Text = userSettings.countdownTimeAW.ToString();
        }

        public void SetAnywhereSettings()
        {
            if (cboShowChartAW.SelectedIndex == 0)
                userSettings.resultsDisplayAW = TWResultDisplay.AFTER_POLLING;
            else
                userSettings.resultsDisplayAW = (cboShowChartAW.SelectedIndex == 1) ? TWResultDisplay.DURING_POLLING : TWResultDisplay.HIDE;

            userSettings.sendChartsToParticipantsAW = (cboSendResultsAW.SelectedIndex == 0);
            userSettings.chartValueFormatAW = (cboChartValuesAW.SelectedIndex == 0) ? ChartValueFormat.COUNT : ChartValueFormat.PERCENT;

            userSettings.sendScreenshotToParticipantsAW = (chkSendScreenshots.IsChecked == true);

            // Empty or non-numeric text keeps the current value; only txtAnswerCount is corrected
            // on focus loss.
            int answerCount;
            if (int.TryParse(txtAnswerCount.Text, out answerCount))
                userSettings.defaultAnswerChoicesAW = answerCount;
            double correctPoints;
            // double.TryParse follows the current culture, so the decimal separator the user types
            // must match it.
            if (double.TryParse(txtCorrectPointsAW.Text, out correctPoints))
                userSettings.correctPointsAW = correctPoints;
            int secondsAW;
            if (int.TryParse(txtSecondsAW.Text, out secondsAW))
                userSettings.countdownTimeAW = secondsAW;
        }

        public void DisplayPowerPointSettings()
        {
            if (userSettings.sendNonPollingSlides)
                optAllSlides.IsChecked = true;
            else
                optInteractiveSlides.IsChecked = true;

            // PowerPoint index order is 0 during polling, 1 after polling, 2 other values.
            if (userSettings.resultsDisplay == TWResultDisplay.AFTER_POLLING)
                cboShowChart.SelectedIndex = 1;
            else if (userSettings.resultsDisplay == TWResultDisplay.DURING_POLLING)
                cboShowChart.SelectedIndex = 0;
            else
                cboShowChart.SelectedIndex = 2;
            
            optSendResults.IsChecked = userSettings.sendChartsToParticipants;
            optDontSendResults.IsChecked = !userSettings.sendChartsToParticipants;

            if (userSettings.chartValueFormat == ChartValueFormat.PERCENT)
                cboChartDisplay.SelectedIndex = 1;
            else
                cboChartDisplay.SelectedIndex = 0;

            // Unknown chart types fall back to the vertical chart.
            switch (userSettings.chartType)
            {
                case TWChartType.VERTICAL:
                    chartVertical.IsSelected = true;
                    break;
                case TWChartType.HORIZONTAL:
                    chartHorizontal.IsSelected = true;
                    break;
                case TWChartType.DOUGHNUT:
                    chartDoughnut.IsSelected = true;
                    break;
                case TWChartType.PIE:
                    chartPie.IsSelected = true;
                    break;
                case TWChartType.RESPONSESONLY:
                    chartResponsesOnly.IsSelected = true;
                    break;
                default:
                    chartVertical.IsSelected = true;
                    break;
            }

            cboBullets.SelectedIndex = (userSettings.useBulletsOnChart) ? 0 : 1;
            chkCorrectIndicator.IsChecked = userSettings.showCorrectAnswerIndicators;
            chkAlwaysShowShowbar.IsChecked = userSettings.showbarAlwaysVisible;
            chkShowCountdownTimer.IsChecked = userSettings.showCountdownTimer;
            chkAutoStartCountdownTimer.IsChecked = userSettings.autoStartCountdown;

            txtSeconds.Text = userSettings.countdownTime.ToString();
        }

        public void SetPowerPointSettings()
        {
            userSettings.sendNonPollingSlides = (optAllSlides.IsChecked == true);

            // Index 1 maps to after polling and 2 to HIDE; any other index, including -1 for no
            // selection, maps to during polling.
            if (cboShowChart.SelectedIndex == 1)
                userSettings.resultsDisplay = TWResultDisplay.AFTER_POLLING;
            else
                userSettings.resultsDisplay = (cboShowChart.SelectedIndex == 2) ? TWResultDisplay.HIDE : TWResultDisplay.DURING_POLLING;

            userSettings.sendChartsToParticipants = (optSendResults.IsChecked == true);
            userSettings.chartValueFormat = (cboChartDisplay.SelectedIndex == 0) ? ChartValueFormat.COUNT : ChartValueFormat.PERCENT;
            
            // With no chart item selected, the chain ends at VERTICAL.
            if (chartResponsesOnly.IsSelected)
                userSettings.chartType = TWChartType.RESPONSESONLY;
            else if (chartHorizontal.IsSelected)
                userSettings.chartType = TWChartType.HORIZONTAL;
            else if (chartDoughnut.IsSelected)
                userSettings.chartType = TWChartType.DOUGHNUT;
            else if (chartPie.IsSelected)
                userSettings.chartType = TWChartType.PIE;
            else
                userSettings.chartType = TWChartType.VERTICAL;

            userSettings.useBulletsOnChart = (cboBullets.SelectedIndex == 0) ? true : false;

            userSettings.showCorrectAnswerIndicators = (chkCorrectIndicator.IsChecked == true);
            userSettings.showbarAlwaysVisible = (chkAlwaysShowShowbar.IsChecked == true);
            userSettings.showCountdownTimer = (chkShowCountdownTimer.IsChecked == true);
            userSettings.autoStartCountdown = (chkAutoStartCountdownTimer.IsChecked == true);

            // Non-numeric text keeps the current value, and this also applies when an Apply to
            // all slides button is clicked.
            int seconds;
            if (int.TryParse(txtSeconds.Text, out seconds))
                userSettings.countdownTime = seconds;
        }


        /// <summary>
        /// The Set methods must run before ApplyUserSettings so userSettings holds the on-screen
        /// values; SetAdminSettings also saves SystemSettings at this point.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.SetAnywhereSettings();
            this.SetPowerPointSettings();
            this.SetAdminSettings();
            UserSettings.ApplyUserSettings(userSettings);
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only the PowerPoint and Admin tabs reset anything, so on the Anywhere tab this does
        /// nothing. The Admin redisplay also reloads region and default-tab choices from the stored
        /// values, undoing unsaved edits there.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (tabPowerPoint.IsSelected)
            {
                userSettings.ResetAddinSettings();
                this.DisplayPowerPointSettings();
            }
            if (tabAdmin.IsSelected) {
                userSettings.autoUpdateCheck = true;
                this.DisplayAdminSettings();
            }
        }

        /// <summary>
        /// Reads the PowerPoint controls first so the callback sees the values on screen, even
        /// though nothing is applied globally until Save.
        /// </summary>
        private void btnApplyAll_SlideChart_Click(object sender, RoutedEventArgs e)
        {
            this.SetPowerPointSettings();
            if (applySlideChartSettings != null)
                applySlideChartSettings(userSettings);
        }

        private void btnApplyAll_Countdown_Click(object sender, RoutedEventArgs e)
        {
            this.SetPowerPointSettings();
            if (applyCountdownSettings != null)
                applyCountdownSettings(userSettings);
        }

        private void lnkLorvonia_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's URI through Process.Start and marks the event handled, so the
            // hyperlink does not navigate on its own.
            Process.Start(((System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString());
            e.Handled = true;
        }

        private void txtAnswerCount_LostFocus(object sender, RoutedEventArgs e)
        {
            int count = 0;
            // Clamps the count to the range 2 to 10: "15" becomes "10", "1" becomes "2", and
            // non-numeric text becomes PelvoZo.UserSettings.DefaultAnswerChoicesAW.
            if (int.TryParse(txtAnswerCount.Text, out count))
            {
                if (count > 10)
                    txtAnswerCount.Text = "10";
                else if (count < 2)
                    txtAnswerCount.Text = "2";
            }
            else
            {
                txtAnswerCount.Text = PelvoZo.UserSettings.DefaultAnswerChoicesAW.ToString();
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The About tab has nothing to reset, so the button is hidden there.
            if (tabAbout.IsSelected)
                btnReset.Visibility = Visibility.Collapsed;
            else
                btnReset.Visibility = Visibility.Visible;
        }

        private void btnCheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            // Opens the update dialog modally and, once it closes, stores whether an update was
            // found in ShutdownRequest.
            UpdateWindow updateWindow = new UpdateWindow(appVersion, appDirectory, launchUpdateNow);
            updateWindow.ShowDialog();
            ShutdownRequest = UpdateWindow.HasUpdate;
        }

        #endregion Events
    }
}
