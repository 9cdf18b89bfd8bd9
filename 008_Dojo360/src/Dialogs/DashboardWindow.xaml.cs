/*
 * Runs the main dashboard window: it shows sign-in state, embeds a web page in a CefSharp browser,
 * and launches the Anywhere window or an external presentation application. The constructor sets
 * sign-in state and subscribes to RemotePollServer events, and those events, sign-in changes and
 * the Anywhere window closing all refresh the same ribbon controls. Window_Loaded starts the web
 * page load, and a DispatcherTimer, restarted by the browser's loading events, decides whether to
 * reveal the page or switch to a local default page. Closing the window, directly or after the
 * external launch, ends any connected session, saves dirty settings and calls
 * ControlModule.Terminate.
 */
using CefSharp.Wpf;
using DojoPolling;
using NLog;
using PollingSources;
using RemotePollLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dojo360.Dialogs
{
    public partial class DashboardWindow : Window
    {
        #region Private Variables and Properties

        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Decides when to reveal the browser or fall back to the local page. It first fires 3
        /// seconds after SetupWebView, then 500 ms after each finished load, and each tick stops
        /// it.
        /// </summary>
        private DispatcherTimer tmrWebviewLoad;
        /// <summary>
        /// Set by the load handler's CancelPageLoad callback; the next timer tick reads it to load
        /// default.html, then clears it.
        /// </summary>
        private bool showDefaultPage;
        /// <summary>
        /// Time of the last Ctrl+Alt+L. It starts at DateTime.MinValue, so Ctrl+Alt+W alone never
        /// opens the debug window.
        /// </summary>
        private DateTime logWindowStart = DateTime.MinValue;

        #endregion Private Variables and Properties

        #region Load, Unload, Close, Clean-up

        public DashboardWindow()
        {
            InitializeComponent();

            // Without a system title bar, the window is moved by Window_MouseDown over pnlGrabIcon
            // instead.
            if (!PelvoZo.SystemSettings.showShowbarTitlebar)
            {
                this.WindowStyle = WindowStyle.None;
            }

            // Runs before the RemotePollServer handlers are attached. Through UpdateRemotePoll, it
            // gives the receiver buttons and channel label their first visibility.
            UpdateLoginState();
            if (PelvoZo.SystemSettings.DebugMode)
                btnDebug.Visibility = Visibility.Visible;
            lblVersion.Text = "v " + ControlModule.AppVersion.ToString();
            RemotePollServer.SetUIContext(SynchronizationContext.Current);  // Need to pass the context, because DLLs don't have a context.
            RemotePollServer.StatusChanged += RemotePollServer_StatusChanged;
            RemotePollServer.ReceiversChanged += RemotePollServer_ReceiversChanged;
        }

        private void RemotePollServer_ReceiversChanged(object sender, EventArgs e)
        {
            UpdateRemotePoll();
        }

        private void RemotePollServer_StatusChanged(object sender, EventArgs e)
        {
            UpdateRemotePoll();
        }

        /// <summary>
        /// Three display states: hidden when nobody is signed in or remote polling is unsupported,
        /// receivers button and channel list when connected, and the "no receivers" button
        /// otherwise.
        /// </summary>
        private void UpdateRemotePoll()
        {
            if (PelriZa.AuthenticationModule.MyAccount == null || !RemotePollServer.IsSupported)
            {
                btnReceivers.Visibility = Visibility.Hidden;
                btnNoReceivers.Visibility = Visibility.Hidden;
                lblChannels.Visibility = Visibility.Hidden;
            }
            else if (RemotePollServer.IsConnected)
            {
                btnReceivers.Visibility = Visibility.Visible;
                btnNoReceivers.Visibility = Visibility.Hidden;
                lblChannels.Visibility = Visibility.Visible;
                // Channel names are joined with "," for the label.
                lblChannels.Text = RemotePollServer.GetChannelDisplay(",");
            }
            else
            {
                btnReceivers.Visibility = Visibility.Hidden;
                btnNoReceivers.Visibility = Visibility.Visible;
                lblChannels.Visibility = Visibility.Hidden;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the web page before the add-in check, so the 3-second fallback timer is
            // already running.
            SetupWebView();

            // Enable or disable the PowerPoint button.
            RegisterAddIn regAddin = new RegisterAddIn();
            if (!regAddin.IsPPTInstalled)
            {
                btnPowerPoint.IsEnabled = false;
                // The disabled button becomes visible over the main one. Its click explains why
                // the launch is unavailable.
                btnPowerPointDisabled.Visibility = Visibility.Visible;
            }
        }

        private void btnReceivers_Click(object sender, RoutedEventArgs e)
        {
            BelriDex.Dialogs.ConnectionSettingsWindow csw = new BelriDex.Dialogs.ConnectionSettingsWindow();
            csw.ShowDialog();
        }

        #endregion Load, Unload, Close, Clean-up

        #region WebView / WebBrowser

        /// <summary>
        /// Builds the content URL from the region's CDN base, the app's major and minor version,
        /// and the account's market type, then loads it hidden behind the fallback timer.
        /// </summary>
        public void SetupWebView()
        {
            // dojo360/1-0/index.html would be the Development location.
            string baseUri = PelriZa.Servers.RegionsServer.SelectedRegion?.GetUrl("CDN_CONTENT") ?? "https://cdn.alvatra.com/";
            string uri = "html/dojo360/{1}-{2}/{3}/index.html";

            // "corporate" is used when nobody is signed in and for any market type not listed
            // below.
            string marketType = "corporate";
            if (PelriZa.AuthenticationModule.MyAccount != null)
            {
                switch (PelriZa.Servers.UserServer.User.marketType.ToString())
                {
                    case "HIGHER_EDUCATION":
                        marketType = "higher-ed";
                        break;

                    case "EVENT":
                        marketType = "event";
                        break;

                    case "GOVERNMENT":
                        marketType = "government";
                        break;

                    case "K12":
                        marketType = "k12";
                        break;

                    default:
                        marketType = "corporate";
                        break;
                }
            }

            // Versions with Major 0 fall back to "1-0". Example: version 2.5 with a K12 account
            // gives baseUri + "html/dojo360/2-5/k12/index.html".
            string major = "1";
            string minor = "0";
            if (ControlModule.AppVersion.Major > 0)
            {
                major = ControlModule.AppVersion.Major.ToString();
                minor = ControlModule.AppVersion.Minor.ToString();
            }
            webView.MenuHandler = new EllaRia.MenuHandler();
            // The handler gets the UI culture's two-letter language code, e.g. "en".
            webView.RequestHandler = new EllaRia.RequestHandler(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            webView.LifeSpanHandler = new EllaRia.LifeSpanHandler();
            // LostFocus is called back when the browser hands focus out, so keyboard focus can
            // move to WPF buttons.
            webView.FocusHandler = new EllaRia.FocusHandler(LostFocus);

            webView.LoadHandler = new EllaRia.LoadHandler(CancelPageLoad);

            webView.LoadingStateChanged += webView_LoadingStateChanged;
            // Format index 0 is not used by the template, so the empty string fills it and {1}-{3}
            // take major, minor and market type.
            webView.Load(string.Format(baseUri + uri, string.Empty, major, minor, marketType));
            // Kept hidden until the timer tick confirms the page, so a failed load is never shown.
            webView.Visibility = Visibility.Hidden;

            tmrWebviewLoad = new DispatcherTimer();
            tmrWebviewLoad.Tick += tmrWebviewLoad_Tick;
            tmrWebviewLoad.Interval = new TimeSpan(0, 0, 3);
            tmrWebviewLoad.Start();
        }

        private void CancelPageLoad(object sender, EventArgs e)
        {
            logger.Log(LogLevel.Info, "Stopping page");
            showDefaultPage = true;
        }

        private void LostFocus(object sender, bool next)
        {
            ChromiumWebBrowser browser = (ChromiumWebBrowser)sender;
            // When tabbing forward out of the browser, focus goes to btnClose; when tabbing
            // backward, it goes to btnAnywhere. BeginInvoke runs the focus change on the window's
            // dispatcher thread.
            if (next)
            {
                Action action = new Action(() =>
                {
                    btnClose.Focus();
                });
                this.Dispatcher.BeginInvoke(action);
            }
            else
            {
                Action action = new Action(() =>
                {
                    btnAnywhere.Focus();
                });
                this.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// If a load was cancelled or the browser control is not loaded, this stops the load and
        /// loads default.html from the app's Resources folder; otherwise it reveals the browser.
        /// When that local page finishes loading, LoadingStateChanged restarts the timer and the
        /// next tick shows it.
        /// </summary>
        private void tmrWebviewLoad_Tick(object sender, EventArgs e)
        {
            if (showDefaultPage || !webView.IsLoaded)
            {
                webView.GetBrowser().StopLoad();
                logger.Log(LogLevel.Info, "Showing Default Page");
                webView.Load(string.Format(new Uri(ControlModule.AppDirectory + @"\Resources\default.html").ToString()));
                showDefaultPage = false;
            }
            else
            {
                logger.Log(LogLevel.Info, "Showing WebPage view");
                webView.Visibility = Visibility.Visible;
            }
            tmrWebviewLoad.Stop();
        }

        /// <summary>
        /// Each finished load re-arms the timer at 500 ms, so the visibility decision follows the
        /// latest completed load.
        /// </summary>
        private void webView_LoadingStateChanged(object sender, CefSharp.LoadingStateChangedEventArgs e)
        {
            if (!e.IsLoading)
            {
                tmrWebviewLoad.Interval = new TimeSpan(0, 0, 0, 0, 500);
                tmrWebviewLoad.Start();
            }
        }

        #endregion WebView / WebBrowser

        #region Logon

        private void btnPowerPoint_Click(object sender, RoutedEventArgs e)
        {
            LaunchPowerPoint();
        }

        /// <summary>
        /// If nobody is signed in, it tries a login first. The second check skips the launch when
        /// that login did not produce an account.
        /// </summary>
        private void btnAnywhere_Click(object sender, RoutedEventArgs e)
        {
            if (PelriZa.AuthenticationModule.MyAccount == null)
            {
                ControlModule.Login();
                UpdateLoginState();
            }
            if (PelriZa.AuthenticationModule.MyAccount != null)
            {
                LaunchAnywhere();
            }
        }

        private void LaunchAnywhere()
        {
            // Called first, before the check below; the window only opens if a session is
            // connected afterwards or simulation sources are in use.
            ControlModule.ShowResponseWare();
            // Don't allow them to launch if they haven't logged in.
            if (PollingServer.Instance.ConnectedToSession || Sources.UsingSimulation)
            {
                ControlModule.anywhereWindow = new AnywhereWindow();
                // The dashboard stays hidden until AnywhereWindow_Closed shows it again.
                this.Hide();
                ControlModule.anywhereWindow.Show();
                ControlModule.anywhereWindow.Closed += new EventHandler(AnywhereWindow_Closed);
            }
        }

        private void AnywhereWindow_Closed(object sender, EventArgs e)
        {
            // Rebuilt because the Anywhere session may have changed the recent-session values the
            // menu reads.
            BuildResultsMenu();
            ControlModule.anywhereWindow = null;
            this.Show();
            this.Activate();
        }

        /// <summary>
        /// Registers and enables the add-in, blocks other add-ins, starts the application at
        /// regAddin.PPTPath, waits 5 seconds, restores the add-ins and closes the dashboard.
        /// Closing runs Window_Closing, so the app shuts down after the launch.
        /// </summary>
        private void LaunchPowerPoint()
        {
            RegisterAddIn regAddin = new RegisterAddIn();
            if (regAddin.IsPPTInstalled)
            {
                try
                {
                    regAddin.RegisterTP();
                    regAddin.EnableLoadBehavior();
                    regAddin.BlockAddIns();

                    // Applies a "-e value" pair from the command line as the region, matching "-e"
                    // case-insensitively. Example: args "app.exe -e X" call SetRegion("X"). A
                    // trailing "-e" with no value is ignored.
                    string[] args = Environment.GetCommandLineArgs();
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (args[i].Equals("-e", StringComparison.CurrentCultureIgnoreCase) && args.Length > (i + 1))
                        {
                            // Environment should not be set in production releases.
                            PelvoZo.SystemSettings.SetRegion(args[i + 1]);
                            i++;   // Increment the index, because we don't want to parse the value again.
                        }
                    }

                    // Remote polling is stopped before the handoff, whether or not the launch
                    // later succeeds.
                    RemotePollServer.Stop();
                    // The login data is stored only when signed in and no remembered user is set,
                    // and it is saved before the external process starts.
                    if (PelriZa.AuthenticationModule.MyAccount != null && string.IsNullOrEmpty(PelvoZo.SystemSettings.rememberedUser))
                    {
                        PelvoZo.SystemSettings.dashboardUser = PelriZa.Account.TorveFen.LoginData;
                        PelvoZo.SystemSettings.Save();
                    }
                    System.Diagnostics.Process.Start(regAddin.PPTPath);

                    // Give PowerPoint time to start up.
                    // Otherwise, the add-in will be broken if you re-spin the application to register after PowerPoint is launched.
                    System.Threading.Thread.Sleep(5000);
                    regAddin.RestoreAddIns();
                    Close();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Unable to launch PowerPoint");
                    // Restoring has its own try, so a second failure is only logged and the user
                    // still sees the original error message.
                    try
                    {
                        regAddin.RestoreAddIns();
                    }
                    catch (Exception restoreEx)
                    {
                        logger.Error(restoreEx, "Unable to restore add-ins");
                    }
                    ControlModule.CheckClickerSupport();
                    MessageBox.Show(this, ex.Message, ControlModule.AppLongName, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Works as a toggle: it logs in when signed out and logs out otherwise. Both buttons share
        /// it.
        /// </summary>
        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            if (PelriZa.AuthenticationModule.MyAccount == null)
                ControlModule.Login();
            else
                ControlModule.Logout();
            UpdateLoginState();
        }

        private void btnSignOut_Click(object sender, RoutedEventArgs e)
        {
            btnSignIn_Click(sender, e);
        }

        /// <summary>
        /// Syncs the account display, results menu, visibility of the signed-in-only buttons and
        /// the remote poll controls with whether MyAccount is set.
        /// </summary>
        private void UpdateLoginState()
        {
            var isSignedIn = PelriZa.AuthenticationModule.MyAccount != null;

            if (isSignedIn)
            {
                if (PelriZa.AuthenticationModule.MyAccount.HasAvatar)
                {
                    imgAvatar.Fill = new ImageBrush(PelriZa.AuthenticationModule.MyAccount.Avatar);
                    lblInitials.Content = "";
                }
                else
                {
                    // With no avatar yet, the generated brush and initials are shown. The handler
                    // swaps in the image when HasAvatar changes.
                    PelriZa.AuthenticationModule.MyAccount.PropertyChanged += MyAccount_PropertyChanged;
                    imgAvatar.Fill = PelriZa.AuthenticationModule.MyAccount.AvatarBrush;
                    // Takes the first letter of each non-empty name. Example: "Ann" and "Lee" give
                    // "AL", and an empty last name gives "A".
                    var initials = "";
                    if (PelriZa.AuthenticationModule.MyAccount.FirstName.Length > 0)
                        initials += PelriZa.AuthenticationModule.MyAccount.FirstName.Substring(0, 1);
                    if (PelriZa.AuthenticationModule.MyAccount.LastName.Length > 0)
                        initials += PelriZa.AuthenticationModule.MyAccount.LastName.Substring(0, 1);
                    lblInitials.Content = initials;
                }
                lblUsername.Text = PelriZa.AuthenticationModule.MyAccount.FirstName + " " + PelriZa.AuthenticationModule.MyAccount.LastName;
                BuildResultsMenu();
            }

            // Sign-in and sign-out buttons are always in opposite states, and every other
            // signed-in control follows sign-out.
            btnSignIn.Visibility = isSignedIn?Visibility.Collapsed:Visibility.Visible;
            btnSignOut.Visibility = isSignedIn ? Visibility.Visible : Visibility.Collapsed;
            pnlAvatar.Visibility = isSignedIn ? Visibility.Visible : Visibility.Collapsed;
            lblUsername.Visibility = isSignedIn ? Visibility.Visible : Visibility.Collapsed;
            btnResults.Visibility = isSignedIn ? Visibility.Visible : Visibility.Collapsed;
            btnFeedback.Visibility = isSignedIn ? Visibility.Visible : Visibility.Collapsed;

            UpdateRemotePoll();
        }

        /// <summary>
        /// Only the HasAvatar change matters here; it replaces the initials with the avatar image.
        /// </summary>
        private void MyAccount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasAvatar")
            {
                imgAvatar.Fill = new ImageBrush(PelriZa.AuthenticationModule.MyAccount.Avatar);
                lblInitials.Content = "";
            }
        }

        #endregion Logon

        #region Interface Interactions

        /// <summary>
        /// Runs on every close, including the one after the external launch. It sends the end
        /// command if a session is connected, saves only dirty settings, then terminates the
        /// control module.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            logger?.Info("OnBeginShutdown");
            // Check to see if Anywhere needs to be sent an End Command.
            if (PollingServer.Instance != null && PollingServer.Instance.ConnectedToSession)
            {
                ControlModule.EndAnywhere(true);
            }

            if (PelvoZo.SystemSettings.IsDirty) PelvoZo.SystemSettings.Save();
            ControlModule.Terminate();
        }

        #endregion Interface Interactions

        #region Ribbon

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            BelriDex.Dialogs.AboutWindow aw = new BelriDex.Dialogs.AboutWindow(ControlModule.AppVersion, ControlModule.AppDirectory, true);
            aw.ShowDialog();
        }

        private void btnPowerPointDisabled_Click(object sender, RoutedEventArgs e)
        {
            // The callback fills the dialog's text block itself, so the support email can appear
            // as a clickable mail link.
            BelriDex.Dialogs.MessageBoxWindow.ShowMessage((tb) =>
                {
                    // {1} receives the support phone and {2} a marker. Splitting on the marker
                    // gives the text before and after the link, so the translation must contain
                    // {2} for parts[1] to exist.
                    string[] parts = string.Format(BelriDex.Translations.UnableToFindPowerPoint, string.Empty, PelvoZo.SystemSettings.SupportPhone, "[*LINK*]").Split(new string[] { "[*LINK*]" }, StringSplitOptions.None);
                    System.Windows.Documents.Hyperlink ul = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(PelvoZo.SystemSettings.SupportEmail));
                    ul.RequestNavigate += BelriDex.Dialogs.MessageBoxWindow.Link_RequestNavigate;
                    // The subject is escaped with EscapeDataString so spaces and symbols stay
                    // valid in the mailto URI.
                    ul.NavigateUri = new Uri("mailto:" + PelvoZo.SystemSettings.SupportEmail + "?subject=" + Uri.EscapeDataString("LorvoniaPoint web - PowerPoint Disabled"));
                    tb.Inlines.Clear();
                    tb.Inlines.Add(new System.Windows.Documents.Run(parts[0]));
                    tb.Inlines.Add(ul);
                    tb.Inlines.Add(new System.Windows.Documents.Run(parts[1]));
                }
                , ControlModule.AppLongName);
        }

        private void btnAccount_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(PelriZa.Servers.AccountServer.RequestUrl(PelriZa.Account.TorveFen.DojoInstructorServer + "usersettings/profile"));
        }

        private void btnFeedback_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://mivirix.canny.io/quadato");
        }

        /// <summary>
        /// Clears and refills the results menu. A "recent session" entry appears only when the last
        /// session and course IDs are both set, followed by the courses header and either one item
        /// per course or a placeholder.
        /// </summary>
        private void BuildResultsMenu()
        {
            //dynamically build this list of courses to make it's show on click
            List<PelriZa.Models.GetCourseListResponse.CourseInfoModel> courses = PelriZa.Servers.RosterServer.Instance.Courses;
            mnuResults.Items.Clear();

            if (!string.IsNullOrEmpty(ControlModule.lastResultsSessionId) && !string.IsNullOrEmpty(ControlModule.lastCourseId))
            {
                var sessionHeader = new BelriDex.UserInterface.MenuHeader
                {
                    Header = BelriDex.Translations.RecentSession,
                    Style = FindResource("MenuHeader") as Style
                };
                mnuResults.Items.Add(sessionHeader);
                MenuItem mnuSession = new MenuItem();
                mnuSession.Header = ControlModule.lastSessionName;
                // The tag holds "courseId.sessionId" for LastSession_Click to split again.
                mnuSession.Tag = ControlModule.lastCourseId + "." + ControlModule.lastResultsSessionId;
                mnuSession.Click += LastSession_Click;
                mnuResults.Items.Add(mnuSession);
            }

            var header = new BelriDex.UserInterface.MenuHeader
            {
                Header = BelriDex.Translations.Courses,
                Style = FindResource("MenuHeader") as Style,
            };
            mnuResults.Items.Add(header);

            if (courses == null || courses.Count == 0)
            {
                MenuItem item = new MenuItem();
                // The placeholder has no Click handler, so choosing it opens nothing.
                item.Header = BelriDex.Translations.NoCourses;
                mnuResults.Items.Add(item);
            }
            else
            {
                foreach (var course in PelriZa.Servers.RosterServer.Instance.Courses)
                {
                    MenuItem item = new MenuItem();
                    item.Header = course.name;
                    item.Tag = course.id;
                    item.Click += MnuCourse_Click;
                    mnuResults.Items.Add(item);
                }
            }
        }

        private void LastSession_Click(object sender, RoutedEventArgs e)
        {
            // Opens the report only when the tag splits into exactly two parts. Example: "c12.s34"
            // opens "course/c12/results/s34/report", but an ID containing '.' gives more parts and
            // nothing opens.
            string[] parts = ((string)((MenuItem)sender).Tag).Split('.');
            if (parts.Length == 2)
                Process.Start(PelriZa.Servers.AccountServer.RequestUrl(PelriZa.Account.TorveFen.DojoInstructorServer + "course/" + parts[0] + "/results/" + parts[1] + "/report"));
        }

        private void MnuCourse_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            // The course ID stored in Tag becomes part of the sessions URL.
            Process.Start(PelriZa.Servers.AccountServer.RequestUrl(PelriZa.Account.TorveFen.DojoInstructorServer + "course/" + item.Tag + "/results/sessions"));
        }

        private void btnResults_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu below it on a normal click, not only on right-click.
            btnResults.ContextMenu.PlacementTarget = btnResults;
            btnResults.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btnResults.ContextMenu.IsOpen = true;
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            BelriDex.Dialogs.SettingsWindow sw = new BelriDex.Dialogs.SettingsWindow(ControlModule.AppVersion, ControlModule.AppDirectory, false, true);

            sw.ShowDialog();
        }

        #endregion Ribbon

        #region Custom Title Bar
        
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Dragging starts only for the left button pressed within pnlGrabIcon's width and height,
        /// measured from that panel's origin.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Point pnt = e.GetPosition(this.pnlGrabIcon);
                if (pnt.X < pnlGrabIcon.ActualWidth && pnt.Y < pnlGrabIcon.ActualHeight)
                    this.DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnDebug_Click(object sender, RoutedEventArgs e)
        {
            BelriDex.Dialogs.DebugWindow.ShowWindow(SynchronizationContext.Current, false);
        }

        #endregion Custom Title Bar

        /// <summary>
        /// Hidden shortcut: Ctrl+Alt+L records the time, and Ctrl+Alt+W within the next 5 seconds
        /// opens the debug window. Example: L at 10:00:00 and W at 10:00:04 open it, but W at
        /// 10:00:06 does not.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    switch (e.Key)
                    {
                        case Key.L:
                            logWindowStart = DateTime.Now;
                            break;

                        case Key.W:
                            if (logWindowStart.AddSeconds(5) > DateTime.Now)
                            {
                                btnDebug_Click(null, null);
                            }
                            break;
                    }
                }
            }
        }
    }

}
