using DojoPolling;
using DojoPolling.Enums;
using DojoPolling.Models;
using DojoPolling.Models.Messages;
using DojoPolling.Models.Questions;
using TalsaLix.Dialogs;
using TalsaLix.Slides;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.CorrectAnswerIndicator;
using TalsaLix.TaskPane;
using TalsaLix.Utilities;
using TalsaLix.Utilities.Conversion;
using TalsaLix.Utilities.Conversion.TWBeta;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using NLog;
using PollingSources;
using RemotePollLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using LorvoniaAnalytics;
using ValvoTia;
using ValvoTia.ZenriVex;
using ValvoTia.Results;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Session;
using LanbeRo;
using PelvoZo;
using BelviTroAddin.Utilities.Analytics;
using PelriZa;
using PelriZa.Account;
using PelriZa.Models;
using PelriZa.Servers;
using BelriDex;
using BelriDex.Dialogs;

namespace TalsaLix
{
    /// <summary>
    /// ControlModule provides access to all of the polling properties and functionality.
    /// </summary>
    internal static class ControlModule
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts as POWERPOINT_UNKNOWN (value 0); nothing in this class assigns it, so any other
        /// value comes from outside.
        /// </summary>
        public static PowerPointVersionEnum PowerPointVersion = PowerPointVersionEnum.POWERPOINT_UNKNOWN;
        /// <summary>
        /// Captured once, when the class is first initialized, from whichever thread touches it
        /// first; later culture changes on that thread are not reflected here.
        /// </summary>
        public static CultureInfo DefaultCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// The 250 ms given here is replaced by 500 in Initialize. SelectionMoveTimer_Elapsed
        /// resets it to 500 after a clean pass and doubles it after other COM errors, capped at
        /// 4000. The LastSelection setter starts and stops it.
        /// </summary>
        public static SynchronizedTimer selectionMoveTimer = new SynchronizedTimer(250);
        /// <summary>
        /// The 100 ms interval is only a starting value, because StartShowSlide sets Interval on
        /// every use before starting the timer.
        /// </summary>
        public static SynchronizedTimer showSlideTimer = new SynchronizedTimer(100);
        /// <summary>
        /// Null until InitializeUIThread runs. Calls written as UIContext?.Post are skipped while
        /// it is null, but ShowSlideScreenShot posts without the null check and needs it set.
        /// </summary>
        public static SynchronizationContext UIContext = null;

        /// <summary>
        /// Wrapper of the presentation being edited. SetActivePresentation swaps it only when the
        /// host reports a different presentation, so its edit slide and selection survive repeated
        /// events for the same one.
        /// </summary>
        public static TWPresentation _activePresentation = null;
        /// <summary>
        /// Wrapper of the presentation in slide show, set in powerpoint_SlideShowBegin and cleared
        /// in powerpoint_SlideShowEnd. CurrentShowSlide returns null while it is null, but several
        /// show handlers dereference it directly and rely on the show having begun.
        /// </summary>
        public static TWPresentation _runningPresentation = null;
        private static IRibbonUI _ribbon;
        private static Microsoft.Office.Interop.PowerPoint.Application _powerpoint;
        /// <summary>
        /// The showbar. Its field is typed object so that this class also loads where WPF is
        /// missing.
        /// </summary>
        public static DojoShowbarWindow showbar { get { return (DojoShowbarWindow)_showbar; } set { _showbar = value; } }
        private static object _showbar;
        /// <summary>
        /// Created in Initialize with 1500 ms. StartPolling replaces the interval with the polling
        /// slide's LivePollingInterval before starting it, and EndPolling and Terminate stop it.
        /// </summary>
        public static SynchronizedTimer liveResultsTimer;
        /// <summary>
        /// Slide whose question is currently open. Only StartPolling sets it, after a successful
        /// start; EndPolling and powerpoint_SlideShowEnd clear it. The remote Repoll command and
        /// the next-slide handler use it to tell whether a poll is open.
        /// </summary>
        public static PollingSlide pollingSlide;
        /// <summary>
        /// True while a screenshot of an ordinary slide has been sent to participants as a poll.
        /// HideSlide ends that poll on the server and clears the flag, and ShowSlideScreenShot
        /// hides any previous screenshot before sending a new one.
        /// </summary>
        private static bool showingSlide = false;
        /// <summary>
        /// Set by StartResponseWareSession on success and cleared first thing in
        /// EndResponseWareSession.
        /// </summary>
        public static string courseId = null;
        public static string sessionName = null;
        /// <summary>
        /// Set whenever a question or slide screenshot is sent, and reset to false when a real
        /// session starts.
        /// </summary>
        public static bool wasPolled = false;
        /// <summary>
        /// These keep the last session's identifiers after the session ends, because
        /// EndResponseWareSession clears courseId but not these. Logout clears lastResultsSessionId
        /// and lastCourseId.
        /// </summary>
        public static string lastResultsSessionId = null;
        public static string lastCourseId = null;
        public static string lastSessionName = null;
        /// <summary>
        /// Set at the start of Terminate so that selection and live-result timer ticks still
        /// arriving afterwards return without touching PowerPoint or the polling objects.
        /// </summary>
        private static bool terminating = false;
        /// <summary>
        /// Slide count seen at the end of the last powerpoint_SlideSelectionChanged; a lower count
        /// on a later call means slides were deleted. Example: 10 before and 9 now, so
        /// HandleSlideDeletes runs and slideCount becomes 9.
        /// </summary>
        private static int slideCount = 0;

        /// <summary>
        /// A running simulation counts as a session even with no polling server; otherwise the
        /// server must exist and report ConnectedToSession.
        /// </summary>
        public static bool HasPollingSession
        {
            get
            {
                if (Sources.UsingSimulation)
                {
                    return true;
                }
                if (PollingServer.Instance == null)
                {
                    return false;
                }
                return PollingServer.Instance.ConnectedToSession;
            }
        }

        /// <summary>
        /// Expects powerPointApp to be assigned already, since the analytics call reads its Version
        /// and Build. Each call adds the timer, remote poll and chat event subscriptions again.
        /// </summary>
        public static void Initialize()
        {
            SystemSettings.AppDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            PollingSession.Clear();

            // The polling window calls back through these delegates to start a real or simulated
            // session.
            DojoPollingWindow.StartResponseWareSession = StartResponseWareSession;
            DojoPollingWindow.StartSimulatedSession = StartSimulatedSession;

            // Process-wide: allows TLS 1.0, 1.1 and 1.2 for every ServicePointManager connection
            // in the host process, not only this add-in's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            TWAnalytics.Initialize(AppVersion.ToString(), powerPointApp.Version + "." + powerPointApp.Build);

            // 1500 ms is only a default; StartPolling overwrites Interval with the slide's own
            // live polling interval.
            liveResultsTimer = new SynchronizedTimer(1500);
            liveResultsTimer.Interval = 1500;
            liveResultsTimer.Elapsed += new System.EventHandler(LiveResultsTimer_Elapsed);

            selectionMoveTimer.Interval = 500;
            selectionMoveTimer.Elapsed += new System.EventHandler(SelectionMoveTimer_Elapsed);

            showSlideTimer.Elapsed += new System.EventHandler(ShowSlideTimer_Elapsed);

            RemotePollSetup();

            // JsonConvert.DefaultSettings is global, so every JsonConvert call without explicit
            // settings, including the region serialization in SetupRegion and Login, writes enums
            // as their names and dates in ISO 8601 form.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                   new Newtonsoft.Json.Converters.StringEnumConverter(),
                   new Newtonsoft.Json.Converters.IsoDateTimeConverter()
               }
            };

            PollingSession.UnreadChatChanged += PollingSession_UnreadChatChanged;
        }

        /// <summary>
        /// Attaches the remote clicker events; this class never detaches them.
        /// </summary>
        private static void RemotePollSetup()
        {
            RemotePollServer.CommandReceived += RemotePollServer_CommandReceived;
            RemotePollServer.ReceiversChanged += RemotePollServer_ReceiversChanged;
            RemotePollServer.StatusChanged += RemotePollServer_StatusChanged;
        }

        /// <summary>
        /// Only asks the ribbon to re-query the chat button; the unread count itself is not used
        /// here. ribbon must already be assigned.
        /// </summary>
        private static void PollingSession_UnreadChatChanged(int unreadCount)
        {
            ribbon.InvalidateControl("Chat.Button");
        }

        /// <summary>
        /// When receivers change while the show sits on a join slide, that slide's HandleNextSlide
        /// runs again so it reacts to the new receiver set. The receivers button is then refreshed,
        /// skipped if no ribbon exists yet.
        /// </summary>
        private static void RemotePollServer_ReceiversChanged(object sender, EventArgs e)
        {
            if (_activePresentation?.CurrentShowSlide?.SlideType == TPSlideType.JoinSlide)
            {
                _activePresentation.CurrentShowSlide.HandleNextSlide();
            }
            ribbon?.InvalidateControl("Receivers.Button");
        }

        /// <summary>
        /// Joins the remote poll session with the polling server's join code only when the remote
        /// server is connected but not yet joined and the polling server is connected; any other
        /// combination leaves things as they are.
        /// </summary>
        private static void RemotePollServer_StatusChanged(object sender, EventArgs e)
        {
            if (RemotePollServer.IsConnected && (!RemotePollServer.IsJoined) && PollingServer.IsServerConnected && RemotePollServer.IsConnected)
            {
                RemotePollServer.JoinSession(TorveFen.RemotePollServer, PollingServer.Instance.JoinCode);
            }
        }

        /// <summary>
        /// Acts only when a slide show window exists, and always drives the first one, as the
        /// collection is one-based. A null argument or a command not listed below does nothing.
        /// </summary>
        private static void RemotePollServer_CommandReceived(object sender, RemotePollServer.CommandArgs e)
        {
            if (e != null)
            {
                if (powerPointApp.SlideShowWindows.Count > 0)
                {
                    switch (e.Command)
                    {
                        case RemotePollServer.PresenterCardCommands.Next:
                            powerPointApp.SlideShowWindows[1].View.Next();
                            break;

                        case RemotePollServer.PresenterCardCommands.Previous:
                            powerPointApp.SlideShowWindows[1].View.Previous();
                            break;

                        // Repoll: with a poll open, that slide's AdvanceSlide is called; with none
                        // open but a polling slide on screen, the show goes to that same slide's
                        // index again and the repoll is counted in analytics.
                        case RemotePollServer.PresenterCardCommands.Repoll:
                            if (pollingSlide != null)
                            {
                                pollingSlide.AdvanceSlide();
                            }
                            else if ((CurrentShowSlide != null) && (CurrentShowSlide.PollingSlide != null))
                            {
                                powerPointApp.SlideShowWindows[1].View.GotoSlide(CurrentShowSlide.PPSlide.SlideIndex);
                                TWAnalytics.RepollClick();
                            }
                            break;

                        // Black toggles: a black screen goes back to running, and any other state,
                        // such as paused, is switched to black.
                        case RemotePollServer.PresenterCardCommands.Black:
                            if (powerPointApp.SlideShowWindows[1].View.State == PpSlideShowState.ppSlideShowBlackScreen)
                            {
                                powerPointApp.SlideShowWindows[1].View.State = PpSlideShowState.ppSlideShowRunning;
                            }
                            else
                            {
                                powerPointApp.SlideShowWindows[1].View.State = PpSlideShowState.ppSlideShowBlackScreen;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread, since it captures that thread's SynchronizationContext for
        /// later Post calls. The context reaches the remote poll server before CheckClickerSupport
        /// may start it, and CheckUpdates does nothing unless someone is already signed in.
        /// </summary>
        public static void InitializeUIThread()
        {
            UIContext = SynchronizationContext.Current;
            KeyboardHandler.Initialize(UIContext);
            CheckUpdates(null);
            RemotePollServer.SetUIContext(UIContext);
            CheckClickerSupport(null);
        }

        /// <summary>
        /// Terminate the Polling Module objects.
        /// </summary>
        public static void Terminate()
        {
            // terminating goes first so timer ticks arriving during shutdown return early. Setting
            // LastSelection to null below also stops selectionMoveTimer through its setter.
            terminating = true;
            logger.Debug("Started Termination");
            TWAnalytics.Terminate();
            liveResultsTimer.Stop();
            selectionMoveTimer.Stop();
            LastSelection = null;

            if (PollingServer.Instance != null)
            {
                PollingServer.Instance.Terminate();
            }

            KeyboardHandler.Terminate();

            logger.Debug("Launching update check");
            // After the update launcher starts, Windows messages are pumped for about 200 ms with
            // DoEvents so queued UI work can run before termination returns.
            UpdateWindow.LaunchUpdate();
            DateTime end = DateTime.Now.AddMilliseconds(200);
            while (DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            logger.Debug("Finished Termination");
        }

        /// <summary>
        /// Repeats the selection processing while LastSelection is set, passing false;
        /// powerpoint_WindowSelectionChange makes the final pass with true. A disposed or missing
        /// slide is skipped, but the selection is kept.
        /// </summary>
        private static void SelectionMoveTimer_Elapsed(object sender, EventArgs e)
        {
            if (terminating)
            {
                return;
            }
            if (LastSelection != null)
            {
                try
                {
                    if ((LastSelection.SelectedSlide != null) && (!LastSelection.SelectedSlide.IsDisposed))
                    {
                        LastSelection.SelectedSlide.ProcessLastSelectionData(LastSelection, false);
                    }
                    // A clean pass undoes any back-off applied after earlier errors.
                    selectionMoveTimer.Interval = 500;
                }
                catch (COMException comex)
                {
                    // The code treats this HResult as the selected object being gone: it logs
                    // through LogOnRecurrence and drops LastSelection, which also stops the timer.
                    if (comex.HResult == -2147188720)
                    {
                        LogModule.LogOnRecurrence(logger, LogModule.RecurrenceWatch.SelectionMoveTimer_ObjectNotFound, 10, comex, "Exception in SelectionMoveTimer_Elapsed");
                        LastSelection = null;
                    }
                    else if (comex.HResult == -2147417846)
                    {
                        // For some reason calling MoveTo causes a HResult -2147417846. MS DLL perhaps?
                    }
                    else
                    {
                        // Other COM errors back off: 500 becomes 1000, then 2000, then 4000, and
                        // stays at 4000. Exceptions that are not COMException are not caught here.
                        logger.Error(comex, "Exception in SelectionMoveTimer_Elapsed");
                        selectionMoveTimer.Interval *= 2;
                        if (selectionMoveTimer.Interval > 4000)
                        {
                            selectionMoveTimer.Interval = 4000;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While the open poll shows results during polling, each tick pushes the current live
        /// results to the slide and starts the timer again; once pollingSlide is cleared or uses
        /// another display mode, the tick does nothing.
        /// </summary>
        private static void LiveResultsTimer_Elapsed(object sender, System.EventArgs e)
        {
            if (terminating)
            {
                return;
            }
            if ((pollingSlide != null) && (pollingSlide.ResultDisplay == TWResultDisplay.DURING_POLLING))
            {
                pollingSlide.ShowResults(PollingSession.PollingQuestion.LiveResults);
                liveResultsTimer.Start();
            }
        }

        /// <summary>
        /// Gets the name of the current application to be used in the UI.
        /// </summary>
        public static string AppName
        {
            get { return "EchoPoll"; }
        }

        /// <summary>
        /// The applicationId to be used in the dashboard for reporting.
        /// </summary>
        public static string ApplicationId
        {
            get
            { return "DOJO_360_ADD_IN_PC"; }
        }

        public static string AppLongName
        {
            get { return "EchoPoll for PowerPoint"; }
        }

        /// <summary>
        /// Read from the executing assembly's metadata on every call. Initialize passes it to
        /// analytics, and CheckUpdates hands it to the update check.
        /// </summary>
        public static Version AppVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public static IRibbonUI ribbon
        {
            get { return _ribbon; }
            set { _ribbon = value; }
        }

        /// <summary>
        /// The host's Application. Setting it joins the PowerPoint event handlers to it (and takes
        /// them off the one it replaces).
        /// </summary>
        public static Microsoft.Office.Interop.PowerPoint.Application powerPointApp
        {
            get
            {
                return _powerpoint;
            }
            // The old application is unhooked before the new one is hooked, so assigning the same
            // instance again leaves one subscription per event, and assigning null detaches
            // everything.
            set
            {
                if (_powerpoint != null)
                {
                    _powerpoint.NewPresentation -= powerpoint_NewPresentation;
                    _powerpoint.AfterPresentationOpen -= powerpoint_AfterPresentationOpen;
                    _powerpoint.PresentationBeforeSave -= powerpoint_PresentationBeforeSave;
                    _powerpoint.PresentationBeforeClose -= powerpoint_PresentationBeforeClose;
                    _powerpoint.SlideSelectionChanged -= powerpoint_SlideSelectionChanged;
                    _powerpoint.PresentationNewSlide -= powerpoint_PresentationNewSlide;
                    _powerpoint.WindowSelectionChange -= powerpoint_WindowSelectionChange;
                    _powerpoint.ColorSchemeChanged -= powerpoint_ColorSchemeChanged;
                    _powerpoint.SlideShowBegin -= powerpoint_SlideShowBegin;
                    _powerpoint.SlideShowNextSlide -= powerpoint_SlideShowNextSlide;
                    _powerpoint.SlideShowOnNext -= powerpoint_SlideShowOnNext;
                    _powerpoint.SlideShowOnPrevious -= powerpoint_SlideShowOnPrevious;
                    _powerpoint.SlideShowNextBuild -= powerpoint_SlideShowNextBuild;
                    _powerpoint.SlideShowNextClick -= powerpoint_SlideShowNextClick;
                    _powerpoint.SlideShowEnd -= powerpoint_SlideShowEnd;
                }
                _powerpoint = value;
                if (_powerpoint != null)
                {
                    _powerpoint.NewPresentation += powerpoint_NewPresentation;
                    _powerpoint.AfterPresentationOpen += powerpoint_AfterPresentationOpen;
                    _powerpoint.PresentationBeforeSave += powerpoint_PresentationBeforeSave;
                    _powerpoint.PresentationBeforeClose += powerpoint_PresentationBeforeClose;
                    _powerpoint.SlideSelectionChanged += powerpoint_SlideSelectionChanged;
                    _powerpoint.PresentationNewSlide += powerpoint_PresentationNewSlide;
                    _powerpoint.WindowSelectionChange += powerpoint_WindowSelectionChange;
                    _powerpoint.ColorSchemeChanged += powerpoint_ColorSchemeChanged;
                    _powerpoint.SlideShowBegin += powerpoint_SlideShowBegin;
                    _powerpoint.SlideShowNextSlide += powerpoint_SlideShowNextSlide;
                    _powerpoint.SlideShowOnNext += powerpoint_SlideShowOnNext;
                    _powerpoint.SlideShowOnPrevious += powerpoint_SlideShowOnPrevious;
                    _powerpoint.SlideShowNextBuild += powerpoint_SlideShowNextBuild;
                    _powerpoint.SlideShowNextClick += powerpoint_SlideShowNextClick;
                    _powerpoint.SlideShowEnd += powerpoint_SlideShowEnd;
                }
            }
        }

        /// <summary>
        /// Built from CodeBase, a file URI. UriBuilder.Path keeps escapes such as %20, so
        /// UnescapeDataString turns them back into spaces before the directory is taken. Initialize
        /// separately stores the directory of Assembly.Location in SystemSettings.AppDirectory.
        /// </summary>
        public static string AppDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Storage lives in TWPresentation.lastSelection, shared with the presentation class. A
        /// non-null value starts selectionMoveTimer and makes the ribbon re-query the six position
        /// menu items, so ribbon must be set; null only stops the timer.
        /// </summary>
        public static LastSelectionData LastSelection
        {
            get { return TWPresentation.lastSelection; }
            set
            {
                TWPresentation.lastSelection = value;
                if (TWPresentation.lastSelection == null)
                {
                    selectionMoveTimer.Stop();
                }
                else
                {
                    selectionMoveTimer.Start();
                    ribbon.InvalidateControl("SaveGroupPosition.MenuItem");
                    ribbon.InvalidateControl("ClearGroupPosition.MenuItem");
                    ribbon.InvalidateControl("SaveFreeformPosition.MenuItem");
                    ribbon.InvalidateControl("ClearFreeformPosition.MenuItem");
                    ribbon.InvalidateControl("SaveShapePosition.MenuItem");
                    ribbon.InvalidateControl("ClearShapePosition.MenuItem");
                }
            }
        }

        /// <summary>
        /// This and CurrentEditSlide follow _activePresentation and return null before any
        /// presentation has been made active.
        /// </summary>
        public static TWSelectedSlides SelectedSlides
        {
            get
            {
                if (_activePresentation == null)
                {
                    return null;
                }
                return _activePresentation.selectedSlides;
            }
        }

        public static TWASlide CurrentEditSlide
        {
            get
            {
                if (_activePresentation == null)
                {
                    return null;
                }
                return _activePresentation.CurrentEditSlide;
            }
        }

        /// <summary>
        /// Follows the running slide show and returns null outside one.
        /// </summary>
        public static TWASlide CurrentShowSlide
        {
            get
            {
                if (_runningPresentation == null)
                {
                    return null;
                }
                return _runningPresentation.CurrentShowSlide;
            }
        }

        /// <summary>
        /// Loads a new wrapper only when nothing is active or the host reports a different
        /// presentation; the same presentation keeps its current wrapper and state.
        /// </summary>
        private static void SetActivePresentation(Presentation active)
        {
            if ((_activePresentation == null) || (!_activePresentation.ppPresentation.Equals(active)))
            {
                _activePresentation = TWPresentation.Load(active);
            }
        }

        private static void powerpoint_NewPresentation(Presentation Pres)
        {
            logger?.Trace("NewPresentation " + Pres.Name);
            TWAnalytics.CreatedPresentation();
        }

        /// <summary>
        /// Older formats are upgraded before the wrapper is loaded. A convertible presentation goes
        /// through TWBetaConverter. Otherwise, if its LastSaveProduct tag differs from AppLongName
        /// and TPConverter says it needs analysis, it is analyzed and repaired, and the user is
        /// prompted only when issues were found.
        /// </summary>
        private static void powerpoint_AfterPresentationOpen(Presentation Pres)
        {
            logger?.Trace("AfterPresentationOpen " + Pres.Name);
            TWAnalytics.OpenedPresentation();

            if (TWBetaConverter.IsConvertable(Pres))
            {
                TWBetaConverter converter = new TWBetaConverter(Pres);
                converter.Convert();
            }
            else if ((Pres.Tags[TWPresentation.LastSaveProduct] != AppLongName) && (TPConverter.NeedsAnalysis(Pres)))
            {
                TPConverter converter = new TPConverter();
                converter.AnalyzeAndRepair(Pres);
                if (converter.Issues.Count > 0)
                {
                    ConversionWindow.DisplayPrompt(converter);
                }
            }

            // When Load hands back the wrapper already active, its edit slide is reloaded from the
            // same PowerPoint slide so it reflects any conversion above. If reloading throws, no
            // edit slide remains and an open settings pane is detached.
            TWPresentation loaded = TWPresentation.Load(Pres);
            if (loaded == _activePresentation)
            {
                if (loaded.CurrentEditSlide != null)
                {
                    Slide oldpp = _activePresentation.CurrentEditSlide.PPSlide;
                    _activePresentation.CurrentEditSlide = null;
                    _activePresentation.selectedSlides.ClearSlides();
                    try
                    {
                        _activePresentation.CurrentEditSlide = loaded.LoadSlide(oldpp);
                        _activePresentation.selectedSlides.AddSlide(_activePresentation.CurrentEditSlide);
                    }
                    catch (Exception)
                    {
                        // Do nothing, We've tried. Just ignore this situation as we don't have the slide.
                    }
                    // If SettingsPane is open and there is no CurrentEditSlide, close the settings pane
                    if ((TaskPaneModule.SettingsPane != null) && (_activePresentation.CurrentEditSlide == null))
                    {
                        TaskPaneModule.SettingsPane.SetSlide(null);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the wrapper's state into the presentation just before PowerPoint saves. Cancel is
        /// never set, so the save always goes ahead.
        /// </summary>
        private static void powerpoint_PresentationBeforeSave(Presentation Pres, ref bool Cancel)
        {
            logger?.Trace("PresentationBeforeSave " + Pres.Name);
            TWPresentation presentation = TWPresentation.Load(Pres);
            if (presentation != null)
            {
                presentation.Save();
            }
        }

        /// <summary>
        /// Only detaches the settings pane from its slide; the close is never cancelled.
        /// </summary>
        private static void powerpoint_PresentationBeforeClose(Presentation Pres, ref bool Cancel)
        {
            logger?.Trace("PresentationBeforeClose " + Pres.Name);
            if (TaskPaneModule.SettingsPane != null)
            {
                TaskPaneModule.SettingsPane.SetSlide(null);
            }
        }

        /// <summary>
        /// Rebuilds the edit state from the host's selection. A single slide that is already the
        /// edit slide returns early, after that slide has been given a null window selection.
        /// Otherwise the old edit slide is saved first, with a deleted-slide COM error logged only
        /// as a warning. Then one selected slide becomes the edit slide, or several are loaded as a
        /// group with no edit slide, and an open settings pane is pointed at the new selection.
        /// </summary>
        private static void powerpoint_SlideSelectionChanged(SlideRange SldRange)
        {
            logger?.Trace("SlideSelectionChanged");

            SetActivePresentation(_powerpoint.ActivePresentation);

            if (_activePresentation.ppPresentation.Slides.Count > 0)
            {
                if (_activePresentation.CurrentEditSlide != null)
                {
                    try
                    {
                        _activePresentation.CurrentEditSlide.HandleWindowSelectionChange(null);
                        if ((SldRange.Count == 1) && (_activePresentation.CurrentEditSlide.PPSlide.SlideIndex == SldRange[1].SlideIndex))
                        {
                            // It is an existing or new slide that we are already dealing with, Do nothing
                            return;
                        }
                        else
                        {
                            _activePresentation.CurrentEditSlide.Save();
                        }
                    }
                    catch (COMException comex)
                    {
                        if (comex.HResult == -2147188720)
                        {
                            logger.Warn(comex, "Slide object does not exist (slide deleted).");
                        }
                        else
                        {
                            logger.Error(comex, "Exception thrown in SlideSelectionChanged.");
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Exception thrown in SlideSelectionChanged.");
                    }
                    // Cleared even when saving failed, so a deleted slide is not kept as the edit
                    // slide.
                    _activePresentation.CurrentEditSlide = null;
                }
                if (SldRange.Count == 1)
                {
                    _activePresentation.selectedSlides.ClearSlides();
                    _activePresentation.CurrentEditSlide = _activePresentation.LoadSlide(SldRange[1]);
                    _activePresentation.selectedSlides.AddSlide(_activePresentation.CurrentEditSlide);

                    // If SettingsPane is open and there is no CurrentEditSlide, close the settings pane
                    if ((TaskPaneModule.SettingsPane != null) && (_activePresentation.CurrentEditSlide == null))
                    {
                        TaskPaneModule.SettingsPane.SetSlide(null);
                    }
                }
                else
                {
                    _activePresentation.CurrentEditSlide = null;

                    _activePresentation.selectedSlides.ClearSlides();
                    // SlideRange is one-based: for three selected slides i runs 1, 2 and 3, and
                    // the loop ends when i reaches Count + 1.
                    for (int i = 1; i < SldRange.Count + 1; i++)
                    {
                        _activePresentation.selectedSlides.AddSlide(_activePresentation.LoadSlide(SldRange[i]));
                    }
                }

                if (TaskPaneModule.SettingsPane != null)
                {
                    TaskPaneModule.SettingsPane.SetSlide(_activePresentation.selectedSlides);
                }
            }
            else
            {
                // An empty presentation leaves nothing selected, and the settings pane gets the
                // empty selection.
                _activePresentation.CurrentEditSlide = null;
                _activePresentation.selectedSlides.ClearSlides();

                if (TaskPaneModule.SettingsPane != null)
                {
                    TaskPaneModule.SettingsPane.SetSlide(_activePresentation.selectedSlides);
                }
            }

            // This can only be done here as the powerpoint object is "State - None" in other methods
            // when they are called.
            if (slideCount > powerPointApp.ActivePresentation.Slides.Count)
            {
                _activePresentation.HandleSlideDeletes();
            }
            // Recorded on every pass that reaches this point, so the next call compares against
            // this count.
            slideCount = powerPointApp.ActivePresentation.Slides.Count;
        }

        /// <summary>
        /// Each slide the host reports as new, if it loads as a wrapper, gets a freshly generated
        /// question id.
        /// </summary>
        private static void powerpoint_PresentationNewSlide(Slide Sld)
        {
            logger?.Trace("PresentationNewSlide " + Sld.SlideIndex);
            TWASlide newTWSlide = TWASlide.LoadSlide(Sld);
            if (newTWSlide != null)
            {
                newTWSlide.LorvoniaQuestionID = TWQuestionModel.ShowGuid(Guid.NewGuid());
            }
        }

        /// <summary>
        /// Any pending delayed screenshot is stopped first. A polling slide on screen handles the
        /// click itself; any other slide restarts the screenshot sequence for the slide now in
        /// view.
        /// </summary>
        private static void powerpoint_SlideShowOnNext(SlideShowWindow Wn)
        {
            showSlideTimer.Stop();
            logger?.Trace("SlideShowOnNext Index=" + Wn.View.Slide?.SlideIndex + " ClickIndex=" + Wn.View?.GetClickIndex());
            if ((_runningPresentation != null) && (_runningPresentation.CurrentShowSlide != null) && (_runningPresentation.CurrentShowSlide.PollingSlide != null))
            {
                _runningPresentation.CurrentShowSlide.HandleOnNext();
            }
            else
            {
                StartShowSlide(Wn.View.Slide);
            }
        }

        /// <summary>
        /// Same split as the next-click handler, after which CurrentShowSlide is reloaded from the
        /// slide now in view; that step needs _runningPresentation to be set.
        /// </summary>
        private static void powerpoint_SlideShowOnPrevious(SlideShowWindow Wn)
        {
            logger?.Trace("SlideShowOnPrevious Index=" + Wn.View.Slide.SlideIndex + " ClickIndex=" + Wn.View.GetClickIndex());

            if ((_runningPresentation != null) && (_runningPresentation.CurrentShowSlide != null) && (_runningPresentation.CurrentShowSlide.PollingSlide != null))
            {
                _runningPresentation.CurrentShowSlide.HandleOnPrevious();
            }
            else
            {
                StartShowSlide(Wn.View.Slide);
            }

            // This replaces the old NextSlide code as slide show order has shifted.
            _runningPresentation.CurrentShowSlide = _runningPresentation.LoadSlide(Wn.Presentation.Slides[Wn.View.Slide.SlideIndex]);
        }

        private static void powerpoint_SlideShowNextBuild(SlideShowWindow Wn)
        {
        }

        private static void powerpoint_SlideShowNextClick(SlideShowWindow Wn, Effect nEffect)
        {
        }

        /// <summary>
        /// Closing an open question on a polling-capable slide and deactivating result storage sit
        /// inside the try, so a failure there is logged and the cleanup below still runs: the
        /// showbar is hidden, the show state is cleared and any screenshot poll is ended.
        /// </summary>
        private static void powerpoint_SlideShowEnd(Presentation Pres)
        {
            logger?.Trace("SlideShowEnd " + Pres.Name);
            try
            {
                if ((pollingSlide != null) && (PollingSession.PollingQuestion != null) && (_runningPresentation.CurrentShowSlide.SlideType.DoesSupportPolling()))
                {
                    pollingSlide.HandlePollingClosed();
                }

                ResultStorage.Deactivate();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to end SlideShow.");
            }

            showbar.Hide();
            pollingSlide = null;
            _runningPresentation.CurrentShowSlide = null;
            _runningPresentation = null;
            if (showingSlide)
            {
                HideSlide();
            }
        }

        /// <summary>
        /// Loads the running wrapper, then looks for any polling-capable slide; finding one sets i
        /// past Count to stop the loop. Example: with 20 slides and the first polling slide at 3, i
        /// becomes 21, then 22, and the loop ends.
        /// </summary>
        private static void powerpoint_SlideShowBegin(SlideShowWindow Wn)
        {
            logger?.Trace("Starting SlideShowBegin");
            try
            {
                _runningPresentation = TWPresentation.Load(Wn.Presentation);
                logger?.Trace("Found Presentation");
                bool haspolling = false;
                logger?.Trace("Indexing Slides");
                for (int i = 1; i <= Wn.Presentation.Slides.Count; i++)
                {
                    TWASlide poller = _runningPresentation.LoadSlide(Wn.Presentation.Slides[i]);
                    if ((poller != null) && (poller.SlideType.DoesSupportPolling()))
                    {
                        logger?.Trace("Found Polling Slide");
                        haspolling = true;
                        i = Wn.Presentation.Slides.Count + 1;
                    }
                }

                // The start-session window is offered only when signed in, a polling server
                // exists, no session is connected and no simulation runs.
                if ((haspolling) && (AuthenticationModule.MyAccount != null) && (PollingServer.Instance != null) && (!PollingServer.Instance.ConnectedToSession) && (!Sources.UsingSimulation))
                {
                    ShowStartSession();
                }

                // The showbar appears at the start only when the user keeps it always visible and
                // a session, real or simulated, exists.
                if ((UserSettings.ShowbarAlwaysVisible) && (HasPollingSession))
                {
                    showbar.Show();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to start SlideShow.");
            }

            logger?.Trace("Finishing SlideShowBegin");
        }


        /// <summary>
        /// Runs in two guarded steps so that a failure closing the old poll does not stop the new
        /// slide from being set.
        /// </summary>
        private static void powerpoint_SlideShowNextSlide(SlideShowWindow Wn)
        {
            logger?.Trace("SlideShowNextSlide Index=" + Wn.View.Slide.SlideIndex);

            // First Did we lose our Polling Slide by navigating without the polling start button?
            try
            {
                // A poll still open while the view has moved to another slide is closed here.
                // Otherwise, a screenshot poll left from the previous slide is ended.
                if ((pollingSlide != null) && (Wn.View.Slide != _runningPresentation.CurrentShowSlide.PPSlide) &&
                    (PollingSession.PollingQuestion != null) &&
                    (_runningPresentation.CurrentShowSlide.SlideType.DoesSupportPolling()))
                {
                    logger?.Warn("Closing Polling in SlideShowNextSlide");
                    pollingSlide.HandlePollingClosed();
                }
                else if (showingSlide)
                {
                    HideSlide();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to close out polling.");
            }

            // Then set the new current slide.
            try
            {
                showbar?.UpdateCountdownTime(UserSettings.CountdownTime);

                // The wrapper for the slide now in view becomes CurrentShowSlide. LoadSlide may
                // return null, and then only the polling-closed check below runs.
                _runningPresentation.CurrentShowSlide = _runningPresentation.LoadSlide(Wn.Presentation.Slides[Wn.View.Slide.SlideIndex]);
                AnalyticsModule.SlideShown(_runningPresentation.CurrentShowSlide);
                if (_runningPresentation.CurrentShowSlide != null)
                {
                    if (HasPollingSession)
                    {
                        // HandleNextSlide returning false leaves the slide to the screenshot path.
                        // The showbar stays shown only when it is set always visible and the show
                        // is running rather than in another state such as black or paused.
                        if (!_runningPresentation.CurrentShowSlide.HandleNextSlide())
                        {
                            if ((UserSettings.ShowbarAlwaysVisible) && (Wn.View.State == PpSlideShowState.ppSlideShowRunning))
                            {
                                ShowSlideScreenShot(true);
                            }
                            else
                            {
                                showbar.Hide();
                                ShowSlideScreenShot(false);
                            }
                        }
                    }
                    else if ((UserSettings.ShowbarAlwaysVisible) && (HasPollingSession))
                    {
                        ShowSlideScreenShot(true);
                    }
                    else
                    {
                        // Without a session the showbar is hidden and ShowSlideScreenShot still
                        // runs; it uploads nothing while no server session is connected.
                        showbar.Hide();
                        ShowSlideScreenShot(false);
                    }
                }

                // When the server is still in the polling-closed state after the change,
                // participants' displays are cleared with the closed message.
                if (PollingServer.Instance?.CurrentState == SessionState.POLLING_CLOSED)
                {
                    PollingServer.Instance.ClearDisplay(Translations.RWPollingClosedMessage);
                }
            }
            catch (Exception ex)
            {
                // CurrentShowSlide is dropped on failure, so later handlers see no slide rather
                // than a stale one.
                logger.Error(ex, "Failed to update CurrentShowSlide.");
                if (_runningPresentation != null)
                {
                    _runningPresentation.CurrentShowSlide = null;
                }
            }
        }

        /// <summary>
        /// With an edit slide, the selection is passed to it. Without one, a pending LastSelection
        /// is finished with true and cleared, which also stops selectionMoveTimer.
        /// </summary>
        private static void powerpoint_WindowSelectionChange(Selection Sel)
        {
            logger?.Trace("WindowSelectionChanged");

            SetActivePresentation(powerPointApp.ActivePresentation);

            if ((_activePresentation != null) && (_activePresentation.CurrentEditSlide != null))
            {
                _activePresentation.CurrentEditSlide.HandleWindowSelectionChange(Sel);
            }
            else
            {
                if ((LastSelection != null) && (LastSelection.SelectedSlide != null) && (!LastSelection.SelectedSlide.IsDisposed))
                {
                    LastSelection.SelectedSlide.ProcessLastSelectionData(LastSelection, true);
                    LastSelection = null;
                }
            }
        }

        /// <summary>
        /// Each slide in the range that loads as a wrapper redraws for the new color scheme; the
        /// others are skipped.
        /// </summary>
        private static void powerpoint_ColorSchemeChanged(SlideRange SldRange)
        {
            logger?.Trace("ColorSchemeChanged");
            TWASlide twSlide = null;
            foreach (object o in SldRange)
            {
                twSlide = TWASlide.LoadSlide((Slide)o);
                if (twSlide != null)
                {
                    twSlide.HandleColorSchemeChanged();
                }
            }
        }

        /// <summary>
        /// Restores the saved region from its JSON, then loads the region list. A failed load
        /// returns false only when no region was saved, after telling the user. After a good load,
        /// the saved region is replaced by the list's entry with the same id, or kept as it was
        /// when no entry matches.
        /// </summary>
        public static bool SetupRegion()
        {
            string region = SystemSettings.currentRegion;
            bool result = true;
            if (!string.IsNullOrEmpty(region))
            {
                RegionsServer.SelectedRegion = JsonConvert.DeserializeObject<RegionsServer.RegionData>(region);
            }
            RegionsServer.Initialize("https://api.pollingservice.example", JalraTix.CleanInstance);
            if (!RegionsServer.Instance.LoadRegions())
            {
                logger.Error("Failed to load regions.");
                if (RegionsServer.SelectedRegion == null)
                {
                    BelriDex.Dialogs.MessageBoxWindow.PromptData prompt = BelriDex.Dialogs.MessageBoxWindow.PromptData.Create(Translations.LaunchFailedTitle, Translations.RegionServerErrorMessage);
                    prompt.TopMost = true;
                    prompt.ShowDialog();
                    result = false;
                }
            }
            else if (RegionsServer.SelectedRegion != null)
            {
                var found = RegionsServer.Instance.GetRegion(RegionsServer.SelectedRegion.id);
                if (found != null)
                {
                    RegionsServer.SelectedRegion = found;
                }
            }
            return result;
        }

        /// <summary>
        /// A remembered user wins over a dashboard user, and only the remembered path records an
        /// analytics event. The dashboard user is one-shot: it is cleared and saved on every call,
        /// used or not. HandlePostLogin acts only if AffirmCredentials produced an account.
        /// </summary>
        public static void CheckRememberMe()
        {
            logger?.Trace("CheckRememberMe");
            if (!string.IsNullOrEmpty(SystemSettings.rememberedUser))
            {
                AuthenticationModule.AffirmCredentials(SystemSettings.rememberedUser);
                HandlePostLogin();
                TWAnalytics.RememberedLogin();
            }
            else if (!string.IsNullOrEmpty(SystemSettings.dashboardUser))
            {
                AuthenticationModule.AffirmCredentials(SystemSettings.dashboardUser);
                HandlePostLogin();
            }

            SystemSettings.dashboardUser = null;
            SystemSettings.Save();
        }

        /// <summary>
        /// Handles the items needed after a login or token check.
        /// </summary>
        private static void HandlePostLogin()
        {
            if (ribbon != null)
            {
                ribbon.Invalidate();
                ribbon.InvalidateControl("Reports.Menu");
            }
            // JalraTix is initialized before the servers because each of them receives
            // JalraTix.Instance, and PollingServer is authenticated with the login cookies right
            // after it is created.
            if (AuthenticationModule.MyAccount != null)
            {
                PollingSession.MyId = AuthenticationModule.MyAccount.LorvoniaId;
                PollingSession.SetModerator(new Participant()
                {
                    userId = AuthenticationModule.MyAccount.LorvoniaId,
                    firstName = AuthenticationModule.MyAccount.FirstName,
                    lastName = AuthenticationModule.MyAccount.LastName,
                    email = AuthenticationModule.MyAccount.Email,
                    courseRole = DojoPolling.Enums.CourseRole.INSTRUCTOR
                });
                TWAnalytics.SetRegion(TorveFen.GatewayServer);

                JalraTix.Initialize(TorveFen.AuthCookie, TorveFen.IdentCookie, TorveFen.GatewayServer);

                PollingServer.Initialize(TorveFen.PollingServer, JalraTix.Instance);
                PollingServer.Instance.Authenticate(TorveFen.LoginCookies);

                SettingsServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                RosterServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                ContentServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                ResultsServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                AccountServer.Initialize(TorveFen.AccountServer, JalraTix.Instance);

                RosterServer.CourseChangedEvent += RosterServer_CourseChangedEvent;

                UserSettings.ReloadSettings();

                if (TaskPaneModule.customTaskPane != null)
                {
                    TaskPaneModule.customTaskPane.Visible = true;
                }

                if (ribbon != null)
                {
                    ribbon.InvalidateControl("TaskPane.Button");
                }

                RosterServer.Instance.DownloadCourses();

                TWAnalytics.LoggedIn(AuthenticationModule.MyAccount.LorvoniaId);
                logger?.Trace("Logged in as " + AuthenticationModule.MyAccount.Email);
            }
        }

        private static void RosterServer_CourseChangedEvent(object sender, EventArgs e)
        {
            if (ribbon != null)
            {
                ribbon.InvalidateControl("Responses.Button");
                ribbon.InvalidateControl("Participants.Button");
                ribbon.InvalidateControl("Reports.Menu");
            }
        }

        /// <summary>
        /// Asks for a region first when none is selected and stores the choice; if there is still
        /// no region, sign-in stops with false. The sign-in runs inside UpdateDialog, and
        /// credentials, captured by the lambda, holds what DoLogin wrote once the dialog closes.
        /// HandlePostLogin runs whether or not AffirmCredentials succeeded, and that result is
        /// returned.
        /// </summary>
        public static bool Login()
        {
            logger?.Trace("Attempting Login");
            if (RegionsServer.SelectedRegion == null)
            {
                RegionWindow regions = new RegionWindow();
                regions.ShowDialog();
                SystemSettings.currentRegion = JsonConvert.SerializeObject(RegionsServer.SelectedRegion);
                SystemSettings.Save();
            }
            if (RegionsServer.SelectedRegion == null)
            {
                return false;
            }
            string credentials = null;

            UpdateDialog updating = new UpdateDialog(Translations.WaitingForSignIn, () =>
            {
                AuthenticationModule.DoLogin(null, ref credentials);
            });
            updating.ShowDialog();

            bool result = AuthenticationModule.AffirmCredentials(credentials);
            if ((!result) && (AuthenticationModule.FailureMessage != null))
            {
                BelriDex.Dialogs.MessageBoxWindow.ShowMessage(AuthenticationModule.FailureMessage, "Sign in failed");
            }
            HandlePostLogin();
            if (AuthenticationModule.MyAccount != null)
            {
                bool rememberMe = UserSettings.RememberMe;
                // Result 0 is the first button, Yes. Once the prompt is suppressed, the stored
                // RememberMe choice is reused without asking.
                if (!UserSettings.SuppressRememberMe)
                {
                    MessageBoxWindow.PromptData prompt = MessageBoxWindow.PromptData.Create(BelriDex.Translations.RememberMe, String.Format(BelriDex.Translations.RememberMeMessage, string.Empty, AppName));
                    prompt.MakeYesNo();
                    prompt.ShowSuppress = true;
                    prompt.ShowDialog();
                    rememberMe = (prompt.Result == 0);
                    UserSettings.SuppressRememberMe = prompt.SuppressState;
                    UserSettings.RememberMe = rememberMe;
                }
                // rememberedUser keeps the login data for CheckRememberMe to use later, or null to
                // forget it.
                if (rememberMe)
                {
                    SystemSettings.rememberedUser = TorveFen.LoginData;
                }
                else
                {
                    SystemSettings.rememberedUser = null;
                }
                SystemSettings.Save();
                UserSettings.SaveSettings();

                // Both checks are posted to the UI thread, and are skipped if InitializeUIThread
                // has not run yet.
                UIContext?.Post(CheckUpdates, null);
                UIContext?.Post(CheckClickerSupport, null);
            }
            return result;
        }

        /// <summary>
        /// The unused state parameter gives this the shape of a SendOrPostCallback so it can be
        /// posted. Starts the remote poll server when clickers are enabled and supported, logging a
        /// failed start; otherwise stops it.
        /// </summary>
        public static void CheckClickerSupport(object state)
        {
            if (UserSettings.SupportsClickers && RemotePollServer.IsSupported)
            {
                try
                {
                    RemotePollServer.Start();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Exception launching RemotePoll");
                }
            }
            else
            {
                RemotePollServer.Stop();
            }
        }

        /// <summary>
        /// Checks at most once per calendar day, comparing dates only, and only when signed in.
        /// Example: last check yesterday at 23:50 and now 00:05, so the dates differ and the check
        /// runs. lastUpdateCheck is not updated here.
        /// </summary>
        public static void CheckUpdates(object state)
        {
            if (AuthenticationModule.MyAccount != null)
            {
                if (DateTime.Now.Date != SystemSettings.lastUpdateCheck.Date)
                {
                    BelriDex.Dialogs.UpdateWindow.AutoCheckUpdate(AppVersion, AppDirectory, false, !UserSettings.AutoUpdateCheck);
                }
            }
        }

        /// <summary>
        /// Handles the logout
        /// </summary>
        /// <returns>true if logged out, otherwise false.</returns>
        public static bool Logout()
        {
            logger?.Trace("Attempting Logout");

            // A connected session is ended before signing out. The ribbon, task pane, JalraTix and
            // SettingsServer are then shut down, so ribbon and customTaskPane must be set. The
            // remembered user is forgotten either way, and AuthenticationModule.Logout's result is
            // returned.
            if ((PollingServer.Instance != null) && PollingServer.Instance.ConnectedToSession)
            {
                if (!EndResponseWare(false))
                {
                    return false;
                }
            }

            lastResultsSessionId = null;
            lastCourseId = null;

            bool result = AuthenticationModule.Logout();
            RemotePollServer.Stop();
            ribbon.Invalidate();
            ribbon.InvalidateControl("Reports.Menu");

            TaskPaneModule.customTaskPane.Visible = false;
            ribbon.InvalidateControl("TaskPane.Button");
            ribbon.InvalidateControl("Simulate.Button");

            TWAnalytics.LoggedOut();

            JalraTix.Terminate();
            SettingsServer.Terminate();

            SystemSettings.rememberedUser = null;
            SystemSettings.Save();
            return result;
        }

        /// <summary>
        /// This is called when the End Session menu is clicked.
        /// It will end the polling session with LorvoniaPoint, and disable polling.
        /// </summary>
        public static void EndSession()
        {
            // Nothing happens unless the user picks Yes (result 0). Then the participant, results,
            // chat and join code windows are closed before the simulated or real session is ended.
            MessageBoxWindow.PromptData prompt = MessageBoxWindow.PromptData.Create(BelriDex.Translations.EndSessionTitle, BelriDex.Translations.EndSessionMessage);
            prompt.MakeYesNo();
            prompt.ShowDialog();

            if (prompt.Result != 0)
            {
                return;
            }

            ParticipantListWindow.CloseWindow();
            ResultsWindow.CloseWindow();
            ChatWindow.CloseWindow();
            JoinCodeWindow.CloseWindow();

            if (Sources.UsingSimulation)
            {
                EndSimulatedSession();
            }
            else
            {
                EndResponseWare(false);
            }
        }

        /// <summary>
        /// Rejoins the remote poll session whenever the polling session and the remote server are
        /// both connected, then makes the ribbon re-query every control that depends on session
        /// state and refreshes the showbar. Every start and end path calls this, so ribbon and
        /// showbar must exist.
        /// </summary>
        private static void SessionStatusHasChanged()
        {
            if ((PollingServer.Instance?.ConnectedToSession ?? false) && RemotePollServer.IsConnected)
            {
                RemotePollServer.JoinSession(TorveFen.RemotePollServer, PollingServer.Instance.JoinCode);
            }

            ribbon.InvalidateControl("Connect.Button");
            ribbon.InvalidateControl("Disconnect.Button");
            ribbon.InvalidateControl("Session.Label");
            ribbon.InvalidateControl("Simulate.Button");
            ribbon.InvalidateControl("Participants.Button");
            ribbon.InvalidateControl("Responses.Button");
            ribbon.InvalidateControl("Chat.Button");

            showbar.UpdateConnectionInfo();
        }

        public static void StartSimulatedSession(int simulateCount)
        {
            // Start and end both clear PollingSession before switching the simulation on or off,
            // then run SessionStatusHasChanged so the ribbon and showbar match.
            PollingSession.Clear();
            Sources.StartSimulation(simulateCount);
            SessionStatusHasChanged();
        }

        public static void EndSimulatedSession()
        {
            PollingSession.Clear();
            Sources.EndSimulation();
            SessionStatusHasChanged();
        }

        /// <summary>
        /// Show the Start Session Dialog
        /// </summary>
        public static void ShowStartSession()
        {
            logger.Trace("Showing DojoPollWindow");

            // Let's not call it if not logged in
            if (AuthenticationModule.MyAccount == null)
            {
                Login();
                if (AuthenticationModule.MyAccount == null)
                {
                    return;
                }
            }

            DojoPollingWindow.ShowWindow(false);
        }
        /// <summary>
        /// This is called when the End ResponseWare menu is clicked.
        /// It will end the polling session with LorvoniaPoint, and disable polling.
        /// </summary>
        public static bool EndResponseWare(bool forceEnd)
        {
            // Ends the real session with removeResults true and no name, and always reports true.
            EndResponseWareSession(true, null);
            return true;
        }

        /// <summary>
        /// Session data is cleared before the server start. On SUCCESS the ten polling-server
        /// events are subscribed, the course and class ids are kept in courseId and the last*
        /// fields for later results, PollingSession.Recovery runs, and the simulation is switched
        /// off. Other results show a message, and SessionStatusHasChanged runs in every case.
        /// </summary>
        public static void StartResponseWareSession(string courseId, string courseName, ClassInfoModel classItem)
        {
            PollingSession.Clear();

            JoinResult result = PollingServer.Instance.StartSession(courseId, classItem);

            if (result == JoinResult.SUCCESS)
            {
                PollingServer.Instance.ResponseReceived += ControlModule_ResponseReceived;
                PollingServer.Instance.PointResponseReceived += ControlModule_PointResponseReceived;
                PollingServer.Instance.ClearResponseReceived += ControlModule_ClearResponseReceived;
                PollingServer.Instance.ParticipantConnected += ControlModule_ParticipantConnected;
                PollingServer.Instance.ParticipantEventReceived += ControlModule_ParticipantEventReceived;
                PollingServer.Instance.TeamsEventReceived += ControlModule_TeamsEventReceived;
                PollingServer.Instance.ChatReceived += ControlModule_ChatReceived;

                PollingServer.Instance.ConnectionLost += ControlModule_ConnectionLost;
                PollingServer.Instance.SessionEndedUnexpectedly += ControlModule_SessionEnded;
                PollingServer.Instance.Reconnected += ControlModule_Reconnected;
                ControlModule.courseId = courseId;
                lastCourseId = courseId;
                lastResultsSessionId = classItem.id;
                lastSessionName = classItem.name;
                PelvoZo.AppData.CourseName = courseName;
                wasPolled = false;
                PollingSession.Recovery();
                ResultsServer.Instance.SetApplicationId(classItem.id);
                TWAnalytics.StartResponseWareSession(AuthenticationModule.MyAccount.LorvoniaId, courseId, null);
                Sources.EndSimulation();
            }
            else if (result == JoinResult.SESSION_NOT_FOUND)
            {
                Common.ShowMessage(BelriDex.Translations.StartSessionError_NotAvailable);
            }
            else
            {
                Common.ShowMessage(BelriDex.Translations.StartSessionError_Failed);
            }
            SessionStatusHasChanged();
        }

        /// <summary>
        /// courseId is cleared but the last* fields are kept. A failed server end is reported, yet
        /// the handlers are still removed and the status refreshed. For ordinary events, removing a
        /// handler that is not attached does nothing, so running this after
        /// ControlModule_SessionEnded has removed them raises no error.
        /// </summary>
        public static void EndResponseWareSession(bool removeResults, string name)
        {
            courseId = null;
            ribbon.InvalidateControl("Reports.Menu");
            DojoPollingResult result = PollingServer.Instance.EndSession();
            if (!result.Success)
            {
                Common.ShowMessage(Translations.EndSessionError_Failed);
            }

            PollingServer.Instance.ResponseReceived -= ControlModule_ResponseReceived;
            PollingServer.Instance.PointResponseReceived -= ControlModule_PointResponseReceived;
            PollingServer.Instance.ClearResponseReceived -= ControlModule_ClearResponseReceived;
            PollingServer.Instance.ParticipantConnected -= ControlModule_ParticipantConnected;
            PollingServer.Instance.ParticipantEventReceived -= ControlModule_ParticipantEventReceived;
            PollingServer.Instance.TeamsEventReceived -= ControlModule_TeamsEventReceived;
            PollingServer.Instance.ChatReceived -= ControlModule_ChatReceived;
            PollingServer.Instance.ConnectionLost -= ControlModule_ConnectionLost;
            PollingServer.Instance.SessionEndedUnexpectedly -= ControlModule_SessionEnded;
            PollingServer.Instance.Reconnected -= ControlModule_Reconnected;

            TWAnalytics.EndSession(false);
            SessionStatusHasChanged();
        }

        /// <summary>
        /// Responses arriving with no open question are dropped; timeStamp is not used.
        /// </summary>
        internal static void ControlModule_ResponseReceived(string userId, string deviceID, string[] response, DateTime timeStamp)
        {
            if (PollingSession.PollingQuestion != null)
            {
                PollingSession.PollingQuestion.AddResponse(userId, deviceID, response);
            }
        }

        internal static void ControlModule_PointResponseReceived(string userId, string deviceID, PointModel response, DateTime timeStamp)
        {
            // Only a hotspot question takes point responses, and the cast relies on that
            // QuestionType check; anything else is dropped.
            if ((PollingSession.PollingQuestion != null) && (PollingSession.PollingQuestion.QuestionType == TWQuestionType.HotSpot))
            {
                ((TWHotSpotQuestion)PollingSession.PollingQuestion).AddPointResponse(userId, deviceID, response);
            }
        }

        /// <summary>
        /// Removes the responder's answer by userId alone; the device id and time are not used.
        /// </summary>
        private static void ControlModule_ClearResponseReceived(string userId, string deviceId, DateTime timeStamp)
        {
            if (PollingSession.PollingQuestion != null)
            {
                PollingSession.PollingQuestion.ClearResponse(userId);
            }
        }

        /// <summary>
        /// Only PARTICIPANT_JOIN_SESSION is handled, and the cast relies on that type string; other
        /// participant events are ignored.
        /// </summary>
        private static void ControlModule_ParticipantEventReceived(ParticipantMessage newEvent)
        {
            string type = newEvent.type;
            if (type == "PARTICIPANT_JOIN_SESSION")
            {
                PollingSession.AddParticipant(((ParticipantJoinMessage)newEvent).participant);
            }
        }

        private static void ControlModule_TeamsEventReceived(SessionTeamsEnabledMessage newEvent)
        {
            PollingSession.AddPollingTeams(newEvent.teams);
        }

        /// <summary>
        /// The chat message is added on the UI thread through UIContext; with no UIContext the
        /// message is dropped.
        /// </summary>
        private static void ControlModule_ChatReceived(SessionChatMessage chatMessage)
        {
            UIContext?.Post(state =>
            {
                PollingSession.AddChatMessage(chatMessage);
            }, null);
        }

        /// <summary>
        /// After the polling server reconnects, the remote poll session is joined again with its
        /// join code when both sides are connected.
        /// </summary>
        internal static void ControlModule_Reconnected()
        {
            if (PollingServer.IsServerConnected && RemotePollServer.IsConnected)
            {
                RemotePollServer.JoinSession(TorveFen.RemotePollServer, PollingServer.Instance.JoinCode);
            }
        }

        internal static void ControlModule_ParticipantConnected(ParticipantConnectedMessage message)
        {
        }

        internal static void ControlModule_ConnectionLost(string reason, out bool userRetry)
        {
            BelriDex.Dialogs.MessageBoxWindow.PromptData prompt = BelriDex.Dialogs.MessageBoxWindow.PromptData.Create(BelriDex.Translations.MobileSessionEnded, reason);
            // Clearing the default options makes Retry index 0 and Ignore index 1.
            prompt.Options.Clear();
            prompt.Options.Add(BelriDex.Translations.Retry);
            prompt.Options.Add(BelriDex.Translations.Ignore);
            prompt.ShowDialog();
            // Retry is reported only when the first option, Retry, is chosen. Any other result,
            // including Ignore, means no retry.
            userRetry = (prompt.Result == 0);
        }

        /// <summary>
        /// Runs when the server ends the session unexpectedly: analytics and status are updated,
        /// the polling window is hidden, and the same handlers that EndResponseWareSession removes
        /// are detached. A null reason ends the session without a message; otherwise the reason is
        /// shown.
        /// </summary>
        internal static void ControlModule_SessionEnded(string reason)
        {
            TWAnalytics.EndSession(false);
            SessionStatusHasChanged();
            DojoPollingWindow.HideWindow();
            PollingServer.Instance.ResponseReceived -= ControlModule_ResponseReceived;
            PollingServer.Instance.PointResponseReceived -= ControlModule_PointResponseReceived;
            PollingServer.Instance.ClearResponseReceived -= ControlModule_ClearResponseReceived;
            PollingServer.Instance.ParticipantConnected -= ControlModule_ParticipantConnected;
            PollingServer.Instance.ParticipantEventReceived -= ControlModule_ParticipantEventReceived;
            PollingServer.Instance.TeamsEventReceived -= ControlModule_TeamsEventReceived;
            PollingServer.Instance.ChatReceived -= ControlModule_ChatReceived;
            PollingServer.Instance.ConnectionLost -= ControlModule_ConnectionLost;
            PollingServer.Instance.SessionEndedUnexpectedly -= ControlModule_SessionEnded;
            PollingServer.Instance.Reconnected -= ControlModule_Reconnected;
            if (reason != null)
            {
                BelriDex.Dialogs.MessageBoxWindow.PromptData prompt = BelriDex.Dialogs.MessageBoxWindow.PromptData.Create(Translations.MobileSessionEnded, reason);
                prompt.ShowDialog();
            }
        }

        /// <summary>
        /// Does nothing unless ordinary slides are sent to participants. A nonzero delay, in
        /// milliseconds, only schedules the screenshot. Otherwise the slide's animation time in
        /// seconds sets the wait: 1.5 s gives 1500 + 250 = 1750 ms. With no animation the
        /// screenshot is sent at once, passing the showbar's current visibility.
        /// </summary>
        public static void StartShowSlide(Slide slide, float delay = 0)
        {
            showSlideTimer.Stop();

            // Don't show the slide if the settings doesn't allow it.
            if (UserSettings.SendNonPollingSlides)
            {
                if (delay != 0)
                {
                    showSlideTimer.Interval = delay;
                    showSlideTimer.Start();
                    return;
                }
                float animationTime = NonTPSlide.AnimationTime(slide);
                if (animationTime > 0)
                {
                    showSlideTimer.Interval = ((animationTime * 1000) + 250);
                    showSlideTimer.Start();
                }
                else
                {
                    ShowSlideScreenShot(showbar.IsVisible);
                }
            }
        }

        /// <summary>
        /// Replaces any earlier screenshot poll. When ordinary slides are sent, the showbar is
        /// hidden and the open question cleared; if connected, the first slide show window is
        /// captured, uploaded and opened as a slide item. A failed upload shows a message and
        /// returns before the showbar is shown again. The show request is queued after the hide, so
        /// on the UI thread it runs second.
        /// </summary>
        internal static void ShowSlideScreenShot(bool showShowbar)
        {
            if (showingSlide)
            {
                HideSlide();
            }
            // Don't show the slide if the settings doesn't allow it.
            if (UserSettings.SendNonPollingSlides)
            {
                UIContext.Post(o =>
                {
                    showbar.Hide();
                }, null);

                PollingSession.PollingQuestion = null;
                logger?.Trace("Polling Info Slide");
                if (PollingServer.Instance?.ConnectedToSession ?? false)
                {
                    try
                    {
                        string fileid = ScreenShot.UploadScreenShort((IntPtr)_powerpoint.SlideShowWindows[1].HWND);
                        PollingServer.Instance.StartPolling(NonTPSlide.CreateRWSlide(fileid));
                        showingSlide = true;
                    }
                    catch (Exception)
                    {
                        BelriDex.Dialogs.MessageBoxWindow.ShowMessage(Translations.ImageUploadFailed, Translations.PollingFailed);
                        PollingSession.PollingQuestion = null;
                        return;
                    }
                }
                wasPolled = true;
                _ribbon.InvalidateControl("Disconnect.Button");
            }

            if (showShowbar)
            {
                UIContext.Post(o =>
                {
                    showbar.Show();
                }, null);
            }
        }

        /// <summary>
        /// Stops first so the delayed screenshot is sent once per StartShowSlide, keeping the
        /// showbar's current visibility.
        /// </summary>
        private static void ShowSlideTimer_Elapsed(object sender, EventArgs e)
        {
            showSlideTimer.Stop();
            ShowSlideScreenShot(showbar.IsVisible);
        }

        /// <summary>
        /// Ends the server-side poll only while connected; the flag is cleared either way.
        /// </summary>
        public static void HideSlide()
        {
            if (PollingServer.Instance?.ConnectedToSession ?? false)
            {
                PollingServer.Instance.EndPolling(true);
            }
            showingSlide = false;
        }

        /// <summary>
        /// Builds the question and clears its PollingId, so an id exists only when a path below
        /// sets one. When connected and not already polling, any image is uploaded first and the
        /// server returns the PollingId; an open poll is logged and leaves result false. A
        /// simulation counts as success and gets a new Guid id if none was set. Only on success do
        /// the session, pollingSlide, countdown, analytics and Sources.OpenPolling change.
        /// </summary>
        public static void StartPolling(PollingSlide slide, TWQuestionModel questionData)
        {
            bool result = false;
            TWBaseQuestion question = TWBaseQuestion.CreateQuestion(questionData);
            wasPolled = true;
            logger?.Trace("Polling question '" + question.Text + "'");
            question.PollingId = null;

            //Do we have polling setup?
            if (PollingServer.Instance?.ConnectedToSession ?? false)
            {
                if (PollingServer.Instance.CurrentState != SessionState.PRESENTATION_POLLING)
                {
                    // Reset the current image fileid
                    if (question.ImageData != null)
                    {
                        try
                        {
                            // A failed image upload stops the poll entirely: the message is shown
                            // and nothing below runs.
                            question.ImageFileId = ContentServer.Instance.FileStackUpload("image.jpg", question.ImageData);
                        }
                        catch (Exception)
                        {
                            BelriDex.Dialogs.MessageBoxWindow.ShowMessage(Translations.ImageUploadFailed, Translations.PollingFailed);
                            PollingSession.PollingQuestion = null;
                            return;
                        }
                    }

                    // Now start the point in time for this question.
                    question.PollingId = PollingServer.Instance.StartPolling(question.ResponseWareQuestion);
                    result = true;
                }
                else
                {// We can't do anything if we already have polling open...
                    logger?.Error("Polling was already open.");
                    result = false;
                }
            }
            if (Sources.UsingSimulation)
            {
                if (question.PollingId == null)
                {
                    question.PollingId = Guid.NewGuid().ToString();
                }
                result = true;
            }

            if (result)
            {
                PollingSession.PollingQuestion = question;
                PollingSession.AddPolledQuestion(question);
                pollingSlide = slide;
                showbar?.UpdateCountdownTime(pollingSlide.CountdownTime);
                AnalyticsModule.PollingOpened(slide);
                Sources.OpenPolling(UIContext);
            }

            // Live results start when the current pollingSlide shows results during polling, using
            // its own LivePollingInterval.
            if ((pollingSlide != null) && (pollingSlide.ResultDisplay == TWResultDisplay.DURING_POLLING))
            {
                liveResultsTimer.Interval = pollingSlide.LivePollingInterval;
                logger?.Trace("Starting Live Results Timer");
                liveResultsTimer.Start();
            }
            wasPolled = true;
            _ribbon.InvalidateControl("Disconnect.Button");
        }

        /// <summary>
        /// Sends results only when charts go to participants and the slide does not hide them. The
        /// latest polled instance of the slide's question, found by guid, supplies the data, and if
        /// it was never polled nothing is sent. Multiple choice builds with true and other
        /// non-hotspot slides with false; hotspot results are requested with the open question's
        /// PollingId and the slide's ShowCorrectAnswers.
        /// </summary>
        public static void UpdateResults(PollingSlide pollingSlide)
        {
            if (UserSettings.SendChartsToParticipants && (pollingSlide.ResultDisplay != TWResultDisplay.HIDE))
            {
                TWBaseQuestion questiondata = PollingSession.FindLastQuestionInstance(pollingSlide.Question.guid);
                if (questiondata == null)
                {
                    return;
                }
                if (pollingSlide is MultipleChoiceSlide)
                {
                    ChartResults results = questiondata.BuildResponseWareResults(pollingSlide, true);
                    PollingServer.Instance.ShowResults(questiondata.PollingId, results);
                }
                else if (pollingSlide is HotSpotSlide)
                {
                    PollingServer.Instance.ShowHotspotResults(PollingSession.PollingQuestion.PollingId, pollingSlide.ShowCorrectAnswers);
                }
                else
                {
                    ChartResults results = questiondata.BuildResponseWareResults(pollingSlide, false);
                    PollingServer.Instance.ShowResults(questiondata.PollingId, results);
                }
            }
        }

        /// <summary>
        /// Needs an open question, since its Text is read at once. When connected, the server poll
        /// closes with true and no results are sent if nobody answered, or if the slide is a word
        /// cloud showing results while ordinary slides are sent; otherwise it closes with false,
        /// keeps the question as resultsQuestion and sends results. Example: ResponderCount 0 takes
        /// the first branch. The closed question is returned after all open-poll state is cleared.
        /// </summary>
        public static TWBaseQuestion EndPolling()
        {
            TWBaseQuestion result = PollingSession.PollingQuestion;
            liveResultsTimer.Stop();
            logger?.Trace("Ending polling on '" + result.Text + "'");
            if (PollingServer.Instance?.ConnectedToSession ?? false)
            {
                if (((PollingSession.PollingQuestion.ResponderCount == 0) ||
                    ((UserSettings.SendNonPollingSlides) && (pollingSlide is WordCloudSlide) &&
                    (pollingSlide.ResultDisplay != TWResultDisplay.HIDE))))
                {
                    PollingServer.Instance.EndPolling(true);
                }
                else
                {
                    PollingServer.Instance.EndPolling(false);
                    PollingSession.resultsQuestion = PollingSession.PollingQuestion;
                    UpdateResults(pollingSlide);
                }
            }
            if ((pollingSlide != null) && (pollingSlide.Countdown != null))
            {
                pollingSlide.Countdown.EndTimer();
            }

            Sources.ClosePolling();

            TWAnalytics.PollingClosed();

            PollingSession.PollingQuestion = null;
            pollingSlide = null;

            return result;
        }

        #region Apply Regular Slides Settings
        /// <summary>
        /// These are kept in static fields, so the delegates exist for as long as the settings
        /// window may call them. The fields are typed object and filled on first use, so that this
        /// class also loads where WPF (the settings window's delegate type) is missing.
        /// </summary>
        internal static BelriDex.Dialogs.SettingsWindow.ApplySettings applySlideChartSettings
        {
            get { return (BelriDex.Dialogs.SettingsWindow.ApplySettings)(_applySlideChartSettings ?? (_applySlideChartSettings = new BelriDex.Dialogs.SettingsWindow.ApplySettings(ApplySlideChartSettings))); }
        }
        private static object _applySlideChartSettings;
        /// <summary>
        /// Walks every slide of the active presentation by one-based index, applying chart settings
        /// to each that loads as a polling slide; multiple choice slides also take the bullet and
        /// correct-answer settings. A changed chart type rebuilds the chart, otherwise results are
        /// refreshed. SelectedSlides must be non-null. Any exception stops the walk: slides already
        /// done keep their changes, the panel is not updated, and the error is logged.
        /// </summary>
        private static void ApplySlideChartSettings(UserSettings.InternalUserSettings userSettings)
        {
            if (powerPointApp.ActivePresentation != null)
            {
                int index = 1;
                try
                {
                    PollingSlide slide;
                    while (index <= powerPointApp.ActivePresentation.Slides.Count)
                    {
                        slide = SelectedSlides.LoadPollingSlide(powerPointApp.ActivePresentation.Slides[index]);
                        if (slide != null)
                        {
                            slide.ChartValue = userSettings.chartValueFormat;
                            if (slide.PollingType == TWAPollingType.MULTIPLE_CHOICE)
                            {
                                MultipleChoiceSlide mcslide = (MultipleChoiceSlide)slide;
                                mcslide.UseBulletsOnChart = userSettings.useBulletsOnChart;
                                mcslide.ShowCorrectAnswers = userSettings.showCorrectAnswerIndicators;

                            }
                            slide.Save();
                            slide.ResultDisplay = userSettings.resultsDisplay;

                            if ((slide.chart != null) && (slide.chart.ChartType != userSettings.chartType))
                            {
                                TalsaLix.TWCharts.TWChart.AddChart(slide, userSettings.chartType);
                            }
                            else
                            {
                                slide.RefreshResults();
                            }

                        }
                        index++;
                    }

                    TaskPaneModule.SettingsPane.UpdatePanel();
                }
                catch (Exception settingException)
                {
                    logger.Error(settingException, "Attempting to Apply slide / chart settings");
                }
            }
        }

        internal static BelriDex.Dialogs.SettingsWindow.ApplySettings applyCountdownSettings
        {
            get { return (BelriDex.Dialogs.SettingsWindow.ApplySettings)(_applyCountdownSettings ?? (_applyCountdownSettings = new BelriDex.Dialogs.SettingsWindow.ApplySettings(ApplyCountdownSettings))); }
        }
        private static object _applyCountdownSettings;
        /// <summary>
        /// Same walk as ApplySlideChartSettings, for countdown settings; AutoStart is set only on
        /// slides that already have a countdown object.
        /// </summary>
        private static void ApplyCountdownSettings(UserSettings.InternalUserSettings userSettings)
        {
            if (powerPointApp.ActivePresentation != null)
            {
                int index = 1;
                try
                {
                    PollingSlide slide;
                    while (index <= powerPointApp.ActivePresentation.Slides.Count)
                    {
                        slide = SelectedSlides.LoadPollingSlide(powerPointApp.ActivePresentation.Slides[index]);
                        if (slide != null)
                        {
                            slide.CountdownTime = userSettings.countdownTime;
                            slide.UseCountdownTimer = userSettings.showCountdownTimer;
                            if (slide.Countdown != null)
                            {
                                slide.Countdown.AutoStart = userSettings.autoStartCountdown;
                            }
                            slide.Save();
                        }
                        index++;
                    }

                    TaskPaneModule.SettingsPane.UpdatePanel();
                }
                catch (Exception settingException)
                {
                    logger.Error(settingException, "Attempting to Apply countdown slide settings");
                }
            }
        }

        #endregion

        public enum PowerPointVersionEnum
        {
            POWERPOINT_UNKNOWN = 0,
            POWERPOINT_2003 = 11,
            POWERPOINT_2007 = 12,
            POWERPOINT_2010 = 14,
            POWERPOINT_2013 = 15,
            POWERPOINT_2016 = 16
        };

        /// <summary>
        /// Snapshot of a shape selection on one slide, used by the position menu items to save or
        /// clear a shape's custom size and position. Only selections of exactly one shape qualify
        /// for either action.
        /// </summary>
        public class LastSelectionData
        {
            public TWASlide SelectedSlide = null;
            public List<int> SlideIndex = new List<int>();
            public List<String> ShapeNames = new List<string>();
            public PointF ShapeLocation = new PointF(0, 0);
            public PointF ShapeSize = new PointF(0, 0);

            /// <summary>
            /// True only for one selected shape named TPCountdown or TPChart, or a CAI_ shape whose
            /// indicator type tag is "1". Example: ["TPChart"] gives true, while ["TPChart",
            /// "TPCountdown"] gives false because two shapes are selected.
            /// </summary>
            public bool CanSavePosition
            {
                get
                {
                    bool result = false;
                    if (ShapeNames.Count == 1)
                    {
                        String shapeName = ShapeNames[0];
                        if ((shapeName == "TPCountdown") || (shapeName == "TPChart"))
                        {
                            result = true;
                        }
                        if (ShapeNames[0].StartsWith("CAI_"))
                        {
                            shapeName = SelectedSlide.FindShape(ShapeNames[0]).Tags[CorrectAnswerIndicator.IndicatorTypeTag];
                            if (shapeName == "1")
                            {
                                result = true;
                            }
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Stores the chosen shape's size and position in user settings. A CAI_ shape with
            /// indicator type "1" is saved through the checkmark indicator, whose cast needs
            /// SelectedSlide to be a MultipleChoiceSlide.
            /// </summary>
            public void SaveSizePosition()
            {
                if (ShapeNames.Count == 1)
                {
                    String shapeName = ShapeNames[0];
                    if ((shapeName == "TPCountdown") || (shapeName == "TPChart"))
                    {
                        var shape = SelectedSlide.PPSlide.FindShape(shapeName);
                        UserSettings.SaveCustomSizePosition(TWSlideObject.GetSizePosition(shape, SelectedSlide.PPSlide));
                    }
                    if (ShapeNames[0].StartsWith("CAI_"))
                    {
                        String indicatorType = SelectedSlide.FindShape(ShapeNames[0]).Tags[CorrectAnswerIndicator.IndicatorTypeTag];
                        if (indicatorType == "1")
                        {
                            var shape = SelectedSlide.PPSlide.FindShape(shapeName);
                            UserSettings.SaveCustomSizePosition(((CheckmarkIndicator)CorrectAnswerIndicator.Load((MultipleChoiceSlide)SelectedSlide, shape)).GetSizePosition());
                        }
                    }
                }
            }

            /// <summary>
            /// All CAI_ shapes share one stored entry under the key CAI_, so clearing CAI_3 clears
            /// it for every indicator; other shapes use their own name as the key.
            /// </summary>
            public void ClearSizePosition()
            {
                if (ShapeNames.Count == 1)
                {
                    String shapeName = ShapeNames[0];
                    if (shapeName.StartsWith("CAI_"))
                    {
                        UserSettings.ClearCustomSizePosition("CAI_");
                    }
                    else
                    {
                        UserSettings.ClearCustomSizePosition(shapeName);
                    }
                }
            }


            /// <summary>
            /// Same rule as CanSavePosition, with the two fixed names checked through a switch.
            /// </summary>
            public bool CanClearPosition
            {
                get
                {
                    bool result = false;
                    if (ShapeNames.Count == 1)
                    {
                        switch (ShapeNames[0])
                        {
                            case "TPCountdown":
                                result = true;
                                break;
                            case "TPChart":
                                result = true;
                                break;
                        }

                        if (ShapeNames[0].StartsWith("CAI_"))
                        {
                            String shapeName = SelectedSlide.FindShape(ShapeNames[0]).Tags[CorrectAnswerIndicator.IndicatorTypeTag];
                            if (shapeName == "1")
                            {
                                result = true;
                            }
                        }
                    }
                    return result;
                }
            }
        }
    }
}
