/*
 * Drives a small toolbar window shown during a slideshow that reports polling state and offers
 * quick actions without taking focus. A 100 ms dispatcher timer reads Session.PollingSession and
 * ControlModule.CurrentShowSlide and rewrites the labels, toggle buttons, paging panel and
 * countdown panel on each tick, so most button handlers only act and leave the display refresh to
 * the next tick. Focus is kept away in three ways: ShowActivated is off, the WS_EX_NOACTIVATE
 * extended style is applied on load and on every activation, and a window hook answers
 * WM_MOUSEACTIVATE with MA_NOACTIVATE. The countdown length lives in CountdownTime and is pushed
 * into the current polling slide's countdown by the start/stop, add and minus handlers, while
 * UpdateCountdownTime sets button states and the mm:ss text. Keyboard shortcuts registered in the
 * constructor are unsubscribed in OnClosed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalsaLix.Utilities;
using NLog;
using LorvoniaAnalytics;
using ValvoTia;
using PelvoZo;
using BelriDex;
using BelriDex.Dialogs;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using DojoPolling;
using PollingSources;
using TalsaLix.Slides;
using Session = ValvoTia.Session;

namespace TalsaLix.Dialogs
{
    /// <summary>
    /// Interaction logic for DojoShowbarWindow.xaml
    /// </summary>
    public partial class DojoShowbarWindow : Window
    {
        // Constants that we need to call into the external DLL to stop focus
        private const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Win32 index for the extended window style, and the extended style bit that stops the
        /// window from becoming the active window when clicked; Window_Loaded and OnActivated
        /// combine them.
        /// </summary>
        private const int WS_EX_NOACTIVATE = 0x08000000;

        /// <summary>
        /// Used with GetWindowLong as a read-modify-write pair: the current extended style is read,
        /// the no-activate bit ORed in, and the result written back, so other style bits are kept.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Drives Timer_Tick every 100 ms on the UI dispatcher, ten refreshes a second, once
        /// started in the constructor.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Built lazily by the first UpdateInsertQuestionMenu call and refilled in place
        /// afterwards; it is also attached as btnInsertCustom's ContextMenu.
        /// </summary>
        private ContextMenu CustomMenu = null;

        /// <summary>
        /// Kept as fields so OnClosed can detach the handlers added in the constructor.
        /// </summary>
        private KeyboardHandler.TWAShortCut timerShortCut;
        private KeyboardHandler.TWAShortCut logShortCut;
        private KeyboardHandler.TWAShortCut windowShortCut;
        /// <summary>
        /// Countdown length in seconds, as UpdateCountdownTime formats it; add and minus change it
        /// in steps of 10 and minus keeps it at or above 0.
        /// </summary>
        private int CountdownTime = 0;
        /// <summary>
        /// Starts a day in the past so the W shortcut cannot open the debug window until the L
        /// shortcut has actually been pressed.
        /// </summary>
        private DateTime logTriggered = DateTime.Now.AddDays(-1);

        public DojoShowbarWindow()
        {
            logger.Trace("DojoShowbarWindow initializing...");
            InitializeComponent();

            // Showing the window does not activate it, so it appears without pulling focus from
            // the window the user is in.
            this.ShowActivated = false;
            if (!SystemSettings.showShowbarTitlebar)
            {
                this.WindowStyle = WindowStyle.None;
            }
            timer.Tick += new EventHandler(Timer_Tick);
            // TimeSpan(days, hours, minutes, seconds, milliseconds), so the interval is 100 ms.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Start();
            // Stays disabled until Timer_Tick sees an open polling question.
            pnlCountdown.IsEnabled = false;

            // May collapse the window straight away when there is neither a live session nor a
            // simulation.
            UpdateConnectionInfo();

            // All three shortcuts use the same flag arguments; only the key differs.
            timerShortCut = KeyboardHandler.AddShortCut(System.Windows.Forms.Keys.T, true, true, false);
            timerShortCut.ShortCutPressed += TimerShortCut_ShortCutPressed;

            logShortCut = KeyboardHandler.AddShortCut(System.Windows.Forms.Keys.L, true, true, false);
            logShortCut.ShortCutPressed += LogShortCut_ShortCutPressed;

            windowShortCut = KeyboardHandler.AddShortCut(System.Windows.Forms.Keys.W, true, true, false);
            windowShortCut.ShortCutPressed += WindowShortCut_ShortCutPressed;
        }

        private void LogShortCut_ShortCutPressed(object sender, EventArgs e)
        {
            // Only records the time; the L shortcut has no visible effect on its own.
            logTriggered = DateTime.Now;
        }

        private void WindowShortCut_ShortCutPressed(object sender, EventArgs e)
        {
            // Opens the debug window only if L was pressed less than five seconds earlier: L at
            // second 0 then W at second 3 opens it, W at second 6 does not.
            if (logTriggered > DateTime.Now.AddSeconds(-5))
            {
                DebugWindow.ShowWindow(ControlModule.UIContext, true);
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left press is considered; the drag starts when the press position, measured
            // from pnlGrabIcon's top-left corner, is below its width and height, so presses to the
            // right of or below the icon fall through to the other controls.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                System.Windows.Point p = e.GetPosition(pnlGrabIcon);
                if (p.X < pnlGrabIcon.ActualWidth && p.Y < pnlGrabIcon.ActualHeight)
                {
                    // DragMove requires the left button to be down, which the button check above
                    // ensures.
                    this.DragMove();
                }
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            logger.Trace("DojoShowbarWindow.Window_Activated Started");
            try
            {
                // Refreshes the countdown controls using the stored CountdownTime and syncs three
                // toggle buttons at once rather than waiting for the next tick; any exception is
                // logged and swallowed so activation continues.
                UpdateCountdownTime(CountdownTime);
                btnResponses.IsChecked = ResultsWindow.IsShowing();
                btnParticipants.IsChecked = ParticipantListWindow.IsShowing();
                btnShowChat.IsChecked = ChatWindow.IsShowing();
            } catch (Exception e1)
            {
                logger.Error(e1);
            }
            logger.Trace("DojoShowbarWindow.Window_Activated Finished");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Trace("DojoShowbarWindow.Window_Loaded Started");
            try
            {
                // The native handle exists by the time Loaded fires, so the extended style can be
                // changed here.
                WindowInteropHelper helper = new WindowInteropHelper(this);
                SetWindowLong(helper.Handle, GWL_EXSTYLE, GetWindowLong(helper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
                // Positioning and the menu build share the try block with the style change, so an
                // exception in an earlier step skips the later ones and is only logged.
                PositionShowbar();
                UpdateInsertQuestionMenu();
            } catch (Exception e1)
            {
                logger.Error(e1);
            }
            logger.Trace("DojoShowbarWindow.Window_Loaded Finished");
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The hook is added here because the HwndSource exists from this point; before it
            // there is no native window to hook.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Win32 message sent when a mouse click would activate an inactive window, and the
            // reply that refuses activation while still delivering the click.
            const int WM_MOUSEACTIVATE = 0x0021;
            const int MA_NOACTIVATE = 3;

            if (msg == WM_MOUSEACTIVATE)
            {
                // Marking the message handled stops WPF's own processing, so MA_NOACTIVATE is the
                // result Windows receives.
                handled = true;
                return new IntPtr(MA_NOACTIVATE);
            }

            // Every other message goes on to normal WPF processing because handled stays false.
            return IntPtr.Zero;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
           
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sets the no-activate bit again whenever an activation does happen.
            SetWindowLong(helper.Handle, GWL_EXSTYLE, GetWindowLong(helper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaches the shortcut handlers so the KeyboardHandler shortcut objects stop calling
            // into this closed window.
            timerShortCut.ShortCutPressed -= TimerShortCut_ShortCutPressed;
            logShortCut.ShortCutPressed -= LogShortCut_ShortCutPressed;
            windowShortCut.ShortCutPressed -= WindowShortCut_ShortCutPressed;
            base.OnClosed(e);
        }

        private void TimerShortCut_ShortCutPressed(object sender, EventArgs e)
        {
            // Null sender and args are fine because btnStartStop_Click uses neither.
            this.btnStartStop_Click(null, null);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stores the current context on every tick; DispatcherTimer ticks on the dispatcher
            // thread, so SynchronizedTimer.SyncContext is the UI context once the first tick has
            // run.
            SynchronizedTimer.SyncContext = SynchronizationContext.Current;
            // Each toggle button mirrors whether its companion window is open, so closing one
            // elsewhere unchecks its button within 100 ms.
            btnResponses.IsChecked = ResultsWindow.IsShowing();
            btnParticipants.IsChecked = ParticipantListWindow.IsShowing();
            btnShowChat.IsChecked = ChatWindow.IsShowing();
            btnJoinCode.IsChecked = JoinCodeWindow.IsShowing();

            if (Session.PollingSession.UnreadChat > 0)
            {
                pnlUnreadChat.Visibility = Visibility.Visible;
                // Counts under 100 are shown as is; 7 shows 7, while 150 shows 99+.
                lblUnreadChat.Text = Session.PollingSession.UnreadChat < 100 ? Session.PollingSession.UnreadChat.ToString() : "99+";
            }
            else
            {
                pnlUnreadChat.Visibility = Visibility.Collapsed;
            }

            // This status text is overwritten below in both branches of the open-question check.
            lblStatus.Text = "Closed";
            lblPoints.Text = Session.PollingSession.TotalPoints.ToString();

            // With no current slide, a fixed icon string and the generic Slide label are shown.
            if (ControlModule.CurrentShowSlide == null)
            {
                lblSlideIcon.Text = "\xF685";
                lblSlideType.Text = "Slide";
            }
            else
            {
                lblSlideIcon.Text = ControlModule.CurrentShowSlide.SlideTypeIcon;
                lblSlideType.Text = ControlModule.CurrentShowSlide.SlideTypeText;
            }

            // Open question: live responder count, repoll and insert disabled, paging hidden,
            // countdown panel usable.
            if (Session.PollingSession.PollingQuestion != null)
            {
                lblStatus.Text = "Open";
                pnlStatus.Background = (this.Resources["DarkSuccess"] as SolidColorBrush);

                if (Session.PollingSession.PollingQuestion.Anonymous)
                {
                    lblSlideInfo.Text = "ANONYMOUS";
                }
                else
                {
                    lblSlideInfo.Text = "RESPONSES";
                }
                lblStatus.Text = "Open";
                lblResponses.Text = Session.PollingSession.PollingQuestion.ResponderCount.ToString();
                btnRepoll.IsEnabled = false;
                btnInsertCustom.IsEnabled = false;
                pnlPaging.Visibility = Visibility.Collapsed;
                pnlCountdown.IsEnabled = true;
            } else
            {
                // No open question: the countdown panel is disabled and the rest depends on the
                // kind of current slide.
                lblStatus.Text = "Close";
                pnlStatus.Background = (this.Resources["DarkDanger"] as SolidColorBrush);
                pnlCountdown.IsEnabled = false;
                btnInsertCustom.IsEnabled = true;
                // Slides whose type supports polling are treated as PollingSlide; the response
                // count comes from the last results, or 0 when none are stored.
                if (ControlModule.CurrentShowSlide != null && ControlModule.CurrentShowSlide.SlideType.DoesSupportPolling())
                {
                    btnRepoll.IsEnabled = true;
                    PollingSlide currentSlide = (PollingSlide)ControlModule.CurrentShowSlide;
                    if (currentSlide.LastResults != null)
                    {
                        lblResponses.Text = currentSlide.LastResults.responderCount.ToString();
                    }
                    else
                    {
                        lblResponses.Text = "0";
                    }
                    if (currentSlide.CanTransitionResults)
                    {
                        // A slide that can transition results is cast to PagedResultSlide for its
                        // page numbers; ResultsPageXY receives the current page, then the page
                        // count.
                        PagedResultSlide pslide = (PagedResultSlide)currentSlide;
                        pnlPaging.Visibility = Visibility.Visible;
                        lblPagingInfo.Text = string.Format(BelriDex.Translations.ResultsPageXY, pslide.CurrentPage, pslide.PageCount);
                    }
                    else
                    {
                        pnlPaging.Visibility = Visibility.Collapsed;
                    }
                }
                else if (ControlModule.CurrentShowSlide != null && ControlModule.CurrentShowSlide.LeaderSlide != null)
                {
                    // Slides carrying a LeaderSlide show leaderboard paging via LeaderboardPageXY
                    // and never allow repoll.
                    lblResponses.Text = "0";
                    btnRepoll.IsEnabled = false;
                    pnlCountdown.IsEnabled = false;
                    btnInsertCustom.IsEnabled = true;
                    LeaderSlide currentSlide = ControlModule.CurrentShowSlide.LeaderSlide;
                    if (currentSlide.CanTransitionResults)
                    {
                        pnlPaging.Visibility = Visibility.Visible;
                        lblPagingInfo.Text = string.Format(BelriDex.Translations.LeaderboardPageXY, currentSlide.CurrentPage, currentSlide.PageCount);
                    }
                    else
                    {
                        pnlPaging.Visibility = Visibility.Collapsed;
                    }
                }
                else 
                {
                    // Any other slide, or no slide: repoll off and paging hidden, with the
                    // response count left as it was.
                    btnRepoll.IsEnabled = false;
                    pnlPaging.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnRepoll_Click(object sender, RoutedEventArgs e)
        {
            // Clears stored results only for a PollingSlide, then sends the running slideshow to
            // the same slide index again; SlideShowWindows is a 1-based COM collection, so index 1
            // is the first slideshow window.
            if(ControlModule.CurrentShowSlide is PollingSlide)
            {
                ((PollingSlide)ControlModule.CurrentShowSlide).ClearResults();
            }
            ControlModule.powerPointApp.SlideShowWindows[1].View.GotoSlide(ControlModule.CurrentShowSlide.PPSlide.SlideIndex);
            TWAnalytics.RepollClick();
        }

        public void UpdateConnectionInfo()
        {
            // Connected to a session shows Live, green when the web socket is connected and red
            // otherwise; a simulation shows Preview; neither collapses the window, and nothing in
            // this method makes it visible again.
            if (PollingServer.Instance != null && PollingServer.Instance.ConnectedToSession)
            {
                lblSessionType.Text = "Live";
                if (PollingServer.Instance.IsWebSocketConnected)
                {
                    bdrSessionType.Background = (this.Resources["LightSuccess"] as SolidColorBrush);
                }
                else
                {
                    bdrSessionType.Background = (this.Resources["LightDanger"] as SolidColorBrush);
                }
            } else if (Sources.UsingSimulation)
            {
                lblSessionType.Text = "Preview";
                bdrSessionType.Background = (this.Resources["LightInfo"] as SolidColorBrush);
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        private void PositionShowbar()
        {
            // Starts at the top-right corner of the work area, e.g. a work-area right edge of 1920
            // and a width of 300 gives Left 1620; RestoreWindowLocation runs last, so any position
            // it applies wins.
            Rect workArea = SystemParameters.WorkArea;
            this.Left = workArea.Right - this.Width;
            this.Top = workArea.Top;
            SystemSettings.RestoreWindowLocation(this);
        }

        private void btnInsertCustom_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilding first guarantees CustomMenu is non-null, so the dialog path below runs
            // only when the menu is already open.
            UpdateInsertQuestionMenu();

            if (CustomMenu != null && !CustomMenu.IsOpen)
            {
                CustomMenu.PlacementTarget = btnInsertCustom;
                CustomMenu.Placement = PlacementMode.Bottom;
                CustomMenu.StaysOpen = false;
                CustomMenu.IsOpen = true;
            }
            else
            {
                InsertCustom(sender, e);
            }
        }

        private void InsertCustom(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes; a null customQuestion means nothing was
            // created.
            InsertQuestionWindow window = new InsertQuestionWindow();
            window.ShowDialog();
            if (window.customQuestion != null)
            {
                // The question is saved before its slide type is parsed, so it is kept even when
                // parsing fails and no slide is made.
                PelvoZo.UserSettings.AddCustomQuestion(window.customQuestion);
                TWAPollingType pollingType;
                // TryParse maps the stored slideType string to TWAPollingType; an unknown name
                // silently skips slide creation.
                if (Enum.TryParse(window.customQuestion.slideType, out pollingType))
                {
                    PollingSlide.CreateSlide(pollingType.ToTPSlideType(), window.customQuestion.BuildQuestion(pollingType));
                    TWAnalytics.CustomQuestionInsert();
                    UpdateInsertQuestionMenu();
                }
            }
        }

        private void InsertParticipantLeaderboard(object sender, RoutedEventArgs e)
        {
            // Each insert handler creates one slide of its kind and reports it through the same
            // CustomQuestionInsert analytics call.
            LeaderSlide.CreateSlide(TPSlideType.DojoParticipantLeaderboardSlide);
            TWAnalytics.CustomQuestionInsert();
        }

        private void InsertJoinSlide(object sender, RoutedEventArgs e)
        {
            JoinSlide.CreateSlide();
            TWAnalytics.CustomQuestionInsert();
        }

        private void InsertTeamLeaderboard(object sender, RoutedEventArgs e)
        {
            LeaderSlide.CreateSlide(TPSlideType.DojoTeamLeaderboardSlide);
            TWAnalytics.CustomQuestionInsert();
        }

        private void InsertTeamMVP(object sender, RoutedEventArgs e)
        {
            LeaderSlide.CreateSlide(TPSlideType.DojoTeamMVPSlide);
            TWAnalytics.CustomQuestionInsert();
        }

        private void UpdateInsertQuestionMenu()
        {
            // The first call creates the menu and attaches it to btnInsertCustom; later calls
            // clear and refill it so the team and recent entries follow current state.
            if (CustomMenu == null)
            {
                CustomMenu = new ContextMenu();
                this.btnInsertCustom.ContextMenu = CustomMenu;
            }
            else
            {
                CustomMenu.Items.Clear();
            }
            // Items are added in a fixed order: custom, participant leaderboard, team entries,
            // join slide, then recent questions.
            MenuItem custom = new MenuItem();
            custom.Header = Translations.Custom;
            custom.Click += new RoutedEventHandler(InsertCustom);
            this.btnInsertCustom.ContextMenu.Items.Add(custom);
            
            custom = new MenuItem();
            custom.Header = Translations.ParticipantLeaderBoard;
            custom.Click += new RoutedEventHandler(InsertParticipantLeaderboard);
            this.btnInsertCustom.ContextMenu.Items.Add(custom);

            // Team leaderboard and MVP entries appear only when the session has at least one team.
            if (Session.PollingSession.Teams.Count > 0)
            {
                custom = new MenuItem();
                custom.Header = Translations.TeamLeaderBoard;
                custom.Click += new RoutedEventHandler(InsertTeamLeaderboard);
                this.btnInsertCustom.ContextMenu.Items.Add(custom);

                custom = new MenuItem();
                custom.Header = Translations.TeamMVPs;
                custom.Click += new RoutedEventHandler(InsertTeamMVP);
                this.btnInsertCustom.ContextMenu.Items.Add(custom);
            }

            custom = new MenuItem();
            custom.Header = Translations.JoinSlide;
            custom.Click += new RoutedEventHandler(InsertJoinSlide);
            this.btnInsertCustom.ContextMenu.Items.Add(custom);

            // Saved questions go in a Recent submenu after a separator; each item keeps its
            // question in Tag for CustomQuestion_Click.
            if (UserSettings.CustomQuestions != null && UserSettings.CustomQuestions.Count > 0)
            {
                Separator sep = new Separator();
                sep.Style = (Style)FindResource("Separator");
                this.btnInsertCustom.ContextMenu.Items.Add(sep);
                MenuItem recent = new MenuItem();
                recent.Header = Translations.Recent;
                this.btnInsertCustom.ContextMenu.Items.Add(recent);
                foreach (UserSettings.CustomQuestion q in UserSettings.CustomQuestions)
                {
                    custom = new MenuItem();
                    custom.Header = q.name;
                    custom.Tag = q;
                    custom.Click += new RoutedEventHandler(CustomQuestion_Click);
                    recent.Items.Add(custom);
                }
            }
        }

        private void CustomQuestion_Click(object sender, RoutedEventArgs e)
        {
            // Reads back the question that UpdateInsertQuestionMenu placed in the clicked item's
            // Tag.
            UserSettings.CustomQuestion question = (UserSettings.CustomQuestion)((MenuItem)sender).Tag;
            TWAPollingType pollingType;
            if (Enum.TryParse(question.slideType, out pollingType))
            {
                PollingSlide.CreateSlide(pollingType.ToTPSlideType(), question.BuildQuestion(pollingType));
                // Removing it and re-adding through AddCustomQuestion re-enters the question in
                // the list, and the rebuild makes the Recent submenu follow the new list; a failed
                // parse leaves the list untouched.
                UserSettings.CustomQuestions.Remove(question);
                UserSettings.AddCustomQuestion(question);
                UpdateInsertQuestionMenu();
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Polling-capable slides page as PagedResultSlide and log paging use; leaderboard
            // slides page through their LeaderSlide without analytics.
            if (ControlModule.CurrentShowSlide.SlideType.DoesSupportPolling())
            {
                ((PagedResultSlide)ControlModule.CurrentShowSlide).PreviousPage();
                TWAnalytics.UsedPaging();
            }
            else if (ControlModule.CurrentShowSlide.LeaderSlide != null)
            {
                ControlModule.CurrentShowSlide.LeaderSlide.PreviousPage();
            }
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnBack_Click, but one page forward.
            if (ControlModule.CurrentShowSlide.SlideType.DoesSupportPolling())
            {
                ((PagedResultSlide)ControlModule.CurrentShowSlide).NextPage();
                TWAnalytics.UsedPaging();
            }
            else if (ControlModule.CurrentShowSlide.LeaderSlide != null)
            {
                ControlModule.CurrentShowSlide.LeaderSlide.NextPage();
            }
        }

        public void UpdateCountdownTime(int time)
        {
            // No polling slide disables the controls and shows Start; a running countdown enables
            // them and shows Stop; a started but stopped one enables them and shows Start; one
            // never started disables them; a polling slide without a countdown enables them and
            // leaves Start/Stop as they are.
            if (ControlModule.pollingSlide == null)
            {
                btnStartStop.IsEnabled = false;
                btnAdd.IsEnabled = false;
                btnMinus.IsEnabled = false;
                lblStopTimer.Visibility = Visibility.Collapsed;
                icoStopTimer.Visibility = Visibility.Collapsed;
                lblStartTimer.Visibility = Visibility.Visible;
                icoStartTimer.Visibility = Visibility.Visible;
            } else if (ControlModule.pollingSlide != null && ControlModule.pollingSlide.Countdown != null)
            {
                if (ControlModule.pollingSlide.Countdown.IsRunning)
                {
                    btnStartStop.IsEnabled = true;
                    btnAdd.IsEnabled = true;
                    btnMinus.IsEnabled = true;
                    lblStopTimer.Visibility = Visibility.Visible;
                    icoStopTimer.Visibility = Visibility.Visible;
                    lblStartTimer.Visibility = Visibility.Collapsed;
                    icoStartTimer.Visibility = Visibility.Collapsed;
                }
                else if (ControlModule.pollingSlide.Countdown.HasStarted)
                {
                    btnStartStop.IsEnabled = true;
                    btnAdd.IsEnabled = true;
                    btnMinus.IsEnabled = true;
                    lblStopTimer.Visibility = Visibility.Collapsed;
                    icoStopTimer.Visibility = Visibility.Collapsed;
                    lblStartTimer.Visibility = Visibility.Visible;
                    icoStartTimer.Visibility = Visibility.Visible;
                }
                else
                {
                    lblStopTimer.Visibility = Visibility.Collapsed;
                    icoStopTimer.Visibility = Visibility.Collapsed;
                    lblStartTimer.Visibility = Visibility.Visible;
                    icoStartTimer.Visibility = Visibility.Visible;
                    btnStartStop.IsEnabled = false;
                    btnAdd.IsEnabled = false;
                    btnMinus.IsEnabled = false;
                }
            }
            else
            {
                btnStartStop.IsEnabled = true;
                btnAdd.IsEnabled = true;
                btnMinus.IsEnabled = true;
            }
            // Only minutes and seconds are shown, so hours drop out: 75 gives 01:15, and 3661
            // gives 01:01.
            TimeSpan span = new TimeSpan(0, 0, time);
            txtCountdownTime.Text = span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
            // Stored last, so callers may pass CountdownTime itself or a new value.
            CountdownTime = time;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adds 10 seconds to any live countdown and to the stored value, e.g. 30 becomes 40
            // and shows 00:40.
            if (ControlModule.CurrentShowSlide.SlideType.DoesSupportPolling())
            {
                PollingSlide tpslide = (PollingSlide)ControlModule.CurrentShowSlide;
                if (tpslide.Countdown != null)
                {
                    tpslide.Countdown.ModifyTime(10);
                }
                CountdownTime += 10;
                UpdateCountdownTime(CountdownTime);
                TWAnalytics.CountdownModified();
            }
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            if (ControlModule.CurrentShowSlide.SlideType.DoesSupportPolling())
            {
                PollingSlide tpslide = (PollingSlide)ControlModule.CurrentShowSlide;
                if (tpslide.Countdown != null)
                {
                    // The live countdown always gets the full -10, while the stored value is
                    // clamped: 5 becomes -5, then 0, and shows 00:00.
                    tpslide.Countdown.ModifyTime(-10);
                }
                CountdownTime -= 10;
                if (CountdownTime < 0)
                {
                    CountdownTime = 0;
                }
                UpdateCountdownTime(CountdownTime);
                TWAnalytics.CountdownModified();
            }
        }

        private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {
            if (ControlModule.CurrentShowSlide != null && ControlModule.CurrentShowSlide.SlideType.DoesSupportPolling())
            {
                // With no countdown yet, a silent one is added and started from CountdownTime;
                // otherwise the existing one toggles, restarting from CountdownTime when it was
                // stopped.
                PollingSlide tpslide = (PollingSlide)ControlModule.CurrentShowSlide;
                if (tpslide.Countdown == null)
                {
                    tpslide.AddSilentCountdown().StartTimer(CountdownTime);
                    lblStopTimer.Visibility = Visibility.Visible;
                    icoStopTimer.Visibility = Visibility.Visible;
                    lblStartTimer.Visibility = Visibility.Collapsed;
                    icoStartTimer.Visibility = Visibility.Collapsed;
                    UpdateCountdownTime(CountdownTime);
                }
                else
                {
                    if (tpslide.Countdown.IsRunning)
                    {
                        tpslide.Countdown.StopTimer();
                        lblStopTimer.Visibility = Visibility.Collapsed;
                        icoStopTimer.Visibility = Visibility.Collapsed;
                        lblStartTimer.Visibility = Visibility.Visible;
                        icoStartTimer.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tpslide.Countdown.StartTimer(CountdownTime);
                        lblStopTimer.Visibility = Visibility.Visible;
                        icoStopTimer.Visibility = Visibility.Visible;
                        lblStartTimer.Visibility = Visibility.Collapsed;
                        icoStartTimer.Visibility = Visibility.Collapsed;
                    }
                }
                TWAnalytics.CountdownModified();
            } else
            {
                // Without a polling slide no countdown is touched; only the labels switch to the
                // Stop state.
                lblStopTimer.Visibility = Visibility.Visible;
                icoStopTimer.Visibility = Visibility.Visible;
                lblStartTimer.Visibility = Visibility.Collapsed;
                icoStartTimer.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the right edge fixed as the size changes: growing from 300 to 400 wide adds
            // -100 to Left.
            this.Left += e.PreviousSize.Width - e.NewSize.Width;
        }

        private void pnlPaging_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Logs paging use whenever the paging panel's visibility changes and it is now
            // Visible.
            if (pnlPaging.Visibility == Visibility.Visible)
            {
                TWAnalytics.UsedPaging();
            }
        }

        private void btnResponses_Click(object sender, RoutedEventArgs e)
        {
            // The check state is taken from IsShowing after the toggle rather than from the click,
            // so the button reflects the window's actual state.
            ResultsWindow.ToggleWindow();
            btnResponses.IsChecked = ResultsWindow.IsShowing();
        }

        private void btnParticipants_Click(object sender, RoutedEventArgs e)
        {
            ParticipantListWindow.ToggleWindow();
            btnParticipants.IsChecked = ParticipantListWindow.IsShowing();
        }

        private void btnShowChat_Click(object sender, RoutedEventArgs e)
        {
            ChatWindow.ToggleWindow();
            btnShowChat.IsChecked = ChatWindow.IsShowing();
        }

        private void btnJoinCode_Click(object sender, RoutedEventArgs e)
        {
            JoinCodeWindow.ToggleWindow();
            btnJoinCode.IsChecked = JoinCodeWindow.IsShowing();
        }
    }
}
