/*
 * Sets up the polling application and tracks its live state: it reads command-line switches,
 * prepares the embedded browser, JSON defaults, remote-poll events and hidden keyboard shortcuts,
 * then handles region selection, sign-in, remember-me, sign-out and update checks. After sign-in,
 * HandlePostLogin builds the shared request client and gives it to each server before anything
 * talks to them. Starting a session subscribes a fixed set of polling-server handlers, and every
 * teardown path must remove that same set. Polling moves through one shared question field:
 * StartPolling fills it, the response handlers feed it, and EndPolling clears it, so these calls
 * have to alternate.
 */
using Dojo360.Dialogs;
using Dojo360.Utilities;
using DojoPolling;
using DojoPolling.Enums;
using DojoPolling.Models;
using DojoPolling.Models.Messages;
using DojoPolling.Models.Questions;
using Newtonsoft.Json;
using NLog;
using RemotePollLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using ValvoTia;
using ValvoTia.Session;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using PelriZa;
using PelriZa.Account;
using PelriZa.Models;
using PelriZa.Servers;
using BelriDex.Dialogs;
using TalsaLix.Dialogs;
using Timer = System.Timers.Timer;
using KeyboardHandler = TalsaLix.Utilities.KeyboardHandler;

namespace Dojo360
{
    internal static class ControlModule
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The question that is open right now, or null when nothing is open. The response handlers
        /// below drop incoming answers while it is null, and the remote Clear command uses it to
        /// choose between starting and ending a poll.
        /// </summary>
        public static TWBaseQuestion pollingQuestion;
		/// <summary>
		/// The results id and course of the session that is running; EndResponseWareSession sets
		/// courseId back to null.
		/// </summary>
		public static string resultsSessionId = null;
		public static string courseId = null;
        public static string sessionName = null;
        /// <summary>
        /// Reset to false each time a live session starts, and set to true only when a question is
        /// opened through the live server, not in simulation.
        /// </summary>
        public static bool wasPolled = false;
		/// <summary>
		/// Copied onto each question as it is created in StartPolling, so changing it only affects
		/// later questions.
		/// </summary>
		public static bool isAnonymous = false;
        /// <summary>
        /// Copies of the last session's ids and name that stay set after the session ends. Logout
        /// clears the course and results ids so the next user does not pick them up.
        /// </summary>
        public static string lastResultsSessionId = null;
        public static string lastCourseId = null;
        public static string lastSessionName = null;
        public static AnywhereWindow anywhereWindow = null;
        /// <summary>
        /// Set from the "-v" switch. When it is not null, AppVersion returns it in place of the
        /// assembly version.
        /// </summary>
        public static System.Version fakeVersion = null;		
		/// <summary>
		/// Set by the "-test" switch. SetupRegion reads it to pick the test endpoint for the
		/// regions server.
		/// </summary>
		private static bool useTestRegions = false;

		/// <summary>
		/// The UI thread's context, captured in PostInitialize. Chat messages and the debug and
		/// reconnect windows are marshalled through it, so it stays null until Initialize has run
		/// on the UI thread.
		/// </summary>
		private static SynchronizationContext UIContext;

        /// <summary>
        /// Starts one day in the past, so the window shortcut does nothing until the log shortcut
        /// has actually been pressed.
        /// </summary>
        private static DateTime logTriggered = DateTime.Now.AddDays(-1);
        private static KeyboardHandler.TWAShortCut logShortCut;
        private static KeyboardHandler.TWAShortCut windowShortCut;

        #region Application Info
        public static string AppName
        {
            get => "EchoPoll";
        }

        public static string ApplicationId
        {
            get => "YOUR_APPLICATION_ID";
        }

        public static string AppLongName
        {
            get => "EchoPoll";
        }

        /// <summary>
        /// Decodes the percent-escapes in the assembly's CodeBase URI (for example %20 back to a
        /// space) before taking the folder part. Without that step the folder name would not match
        /// the real path on disk.
        /// </summary>
        public static string AppDirectory
        {
            get
            {
                UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }
        }

        /// <summary>
        /// Gets the App version number, formatted correctly to be used in queries to the servers.
        /// </summary>
        public static System.Version AppVersion
        {
            // Takes the "-v" override when one was given, so a build can report any version number
            // to the update check and to analytics.
            get
            {
                if(fakeVersion != null)
                {
                    return fakeVersion;
                }
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Must run first and on the UI thread. Both PostInitialize, called from
        /// Initialize_CEFSharp, and the keyboard handler capture SynchronizationContext.Current,
        /// and those captured contexts are what later posts run on.
        /// </summary>
        public static void Initialize()
        {
            var args = Environment.GetCommandLineArgs();
            int i = 0;
            Dojo360.Utilities.Logging.Initialize();

            // Reads the switches in order. "-e" and "-v" also take the next argument when one
            // exists and move i past it. A switch with no value after it is ignored.
            for (; i < args.Length; i++)
            {
                if(args[i].Equals("-e", StringComparison.CurrentCultureIgnoreCase) && args.Length > (i + 1))
                {
                    PelvoZo.SystemSettings.SetRegion(args[i+1]);
                    i++;
                }

                if (args[i].Equals("-v", StringComparison.CurrentCultureIgnoreCase) && args.Length > (i + 1))
                {
                    try
                    {
                        // Example: "-v 2.5.1" gives 2.5.1 and logs "2.5.1". "-v abc" throws a
                        // FormatException. "-v 2.5" parses, but ToString(3) then throws because
                        // the build part is missing. Both errors land in the catch below, which
                        // resets the override, so the real assembly version is used.
                        fakeVersion = new System.Version(args[i + 1]);
                        logger.Debug("Fake version set to " + fakeVersion.ToString(3));
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Setting fake version");
                        fakeVersion = null;
                    }
                    i++;
                }

                if (args[i].Equals("-debug", StringComparison.CurrentCultureIgnoreCase))
                {
                    PelvoZo.SystemSettings.DebugMode = true;
                }

                // Only one branch of this chain runs for each argument. If several language
                // switches are given, each one sets the culture in turn, so the last one on the
                // command line decides the UI language.
                if(args[i].Equals("-french", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr");
                }
                else if (args[i].Equals("-spanish", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("es");
                }
                else if (args[i].Equals("-italian", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("it");
                }
                else if (args[i].Equals("-german", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
                }
                else if (args[i].Equals("-polish", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl");
                }
                else if (args[i].Equals("-dutch", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl");
                }
                else if (args[i].Equals("-russian", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru");
                }
                else if (args[i].Equals("-ukranian", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("uk");
                }
                else if (args[i].Equals("-arabic", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ar");
                }
                else if (args[i].Equals("-chinese", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh");
                }
                else if (args[i].Equals("-viatnamese", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("vi");
                }
                else if (args[i].Equals("-japanese", StringComparison.CurrentCultureIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja");
                }
                else if (args[i].Equals("-test", StringComparison.CurrentCultureIgnoreCase))
                {
                    useTestRegions = true;
                }
            }

            // Allows TLS 1.0, 1.1 and 1.2 on outgoing HTTPS connections before the browser starts
            // and before any server call is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            Initialize_CEFSharp();
            PelvoZo.SystemSettings.AppDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Common.CleanUp();
            // Gives the polling window the functions to call when the user starts a live or
            // simulated session, so it can start them without referring to this class directly.
            BelriDex.Dialogs.DojoPollingWindow.StartResponseWareSession = StartResponseWareSession;
            BelriDex.Dialogs.DojoPollingWindow.StartSimulatedSession = PollingSources.Sources.StartSimulation;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            LorvoniaAnalytics.TWAnalytics.Initialize(AppVersion.ToString(), string.Empty);
            // From here on, every JsonConvert call with no explicit settings writes enums as their
            // names and dates in ISO form. This includes the saved region data that SetupRegion
            // reads and Login writes.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new Newtonsoft.Json.Converters.StringEnumConverter(),
                    new Newtonsoft.Json.Converters.IsoDateTimeConverter()
                }
            };
            RemotePollServer.StatusChanged += RemotePollServer_StatusChanged;
            RemotePollServer.CommandReceived += RemotePollServer_CommandReceived;


            KeyboardHandler.Initialize(SynchronizationContext.Current);
            // Both shortcuts are registered with the same modifier flags. Pressing L records a
            // time, and W opens the debug window only if it follows L closely enough.
            logShortCut = KeyboardHandler.AddShortCut(System.Windows.Forms.Keys.L, true, true, false);
            logShortCut.ShortCutPressed += LogShortCut_ShortCutPressed;

            windowShortCut = KeyboardHandler.AddShortCut(System.Windows.Forms.Keys.W, true, true, false);
            windowShortCut.ShortCutPressed += WindowShortCut_ShortCutPressed;
        }

        private static void LogShortCut_ShortCutPressed(object sender, EventArgs e)
        {
            logTriggered = DateTime.Now;
        }

        private static void WindowShortCut_ShortCutPressed(object sender, EventArgs e)
        {
            // Example: L pressed at 10:00:00 and W at 10:00:04 opens the window, because 10:00:00
            // is later than 09:59:59. W at 10:00:06 does nothing.
            if(logTriggered > DateTime.Now.AddSeconds(-5))
            {
                DebugWindow.ShowWindow(UIContext, false);
            }
        }

        private static void RemotePollServer_StatusChanged(object sender, EventArgs e)
        {
            // When the remote-poll link connects and it has not joined anything yet, it joins the
            // live session's join code. Without a connected live session it stays unjoined until a
            // session starts or the link reconnects.
            if(RemotePollServer.IsConnected)
            {
                if (!RemotePollServer.IsJoined)
                {
                    if(PollingServer.IsServerConnected && RemotePollServer.IsConnected)
                    {
                        RemotePollServer.JoinSession(TorveFen.RemotePollServer, PollingServer.Instance.JoinCode);
                    }
                }
            }
        }

        private static void RemotePollServer_ReceiversChanged(object sender, EventArgs e)
        {
        }

        private static void RemotePollServer_CommandReceived(object sender, RemotePollServer.CommandArgs e)
        {
            if(e != null)
            {
                // Only the Clear command is handled, and all others are ignored. It works as a
                // toggle: it starts a poll through the window when no question is open, and ends
                // the open one otherwise. Nothing happens if the window does not exist.
                switch (e.Command)
                {
                    case RemotePollServer.PresenterCardCommands.Clear:
                        {
                            if (anywhereWindow != null)
                            {
                                if (pollingQuestion == null)
                                {
                                    anywhereWindow.StartPolling(null);
                                }
                                else
                                {
                                    anywhereWindow.EndPolling();
                                }
                            }                            
                            break;
                        }
                }
            }
        }

        public static void PostInitialize()
        {
            // Also called from Initialize_CEFSharp during Initialize, so UIContext is the context
            // of whatever thread ran Initialize. Update checks are skipped here unless an account
            // is already signed in.
            CheckUpdates();
            UIContext = SynchronizationContext.Current;
        }

        public static void Terminate()
        {
            logger.Debug("Started Termination");
            LorvoniaAnalytics.TWAnalytics.Terminate();
            DebugWindow.CloseWindow();
            RemotePollServer.Stop();
            // Blocks the calling thread for 200 ms after stopping the remote-poll server and
            // before termination is logged as finished.
            System.Threading.Tasks.Task.Delay(200).Wait();

            logger.Debug("Finished Termination");
        }

        private static void Initialize_CEFSharp()
        {
            CefSharp.Wpf.CefSettings settings = new CefSharp.Wpf.CefSettings();
            settings.SetOffScreenRenderingBestPerformanceArgs();
            // The browser writes its log to the user's roaming application-data folder, at Info
            // level and above.
            settings.LogFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll\\CefSharp.log";
            settings.LogSeverity = CefSharp.LogSeverity.Info;
            CefSharp.Cef.Initialize(settings);
            PostInitialize();
        }

        /// <summary>
        /// Returns false only when the region list cannot be loaded and no region was saved before.
        /// In that case an error prompt is shown first. If the list fails to load but a saved
        /// region exists, setup still succeeds and that saved region is used.
        /// </summary>
        public static bool SetupRegion()
        {
            var settings = PelvoZo.SystemSettings.currentRegion;
            bool success = true;
            if (!string.IsNullOrEmpty(settings))
            {
                // Restores the region saved by Login. The saved JSON uses the enum and date
                // settings that Initialize installed.
                RegionsServer.SelectedRegion = JsonConvert.DeserializeObject<RegionsServer.RegionData>(settings);
            }

            if (useTestRegions)
            {
                PelriZa.Servers.RegionsServer.Initialize("https://api.test.pollvendor.example", JalraTix.CleanInstance);
            }
            else
            {
                PelriZa.Servers.RegionsServer.Initialize("https://api.pollvendor.example", JalraTix.CleanInstance);
            }

            if (!RegionsServer.Instance.LoadRegions())
            {
                logger.Error("Failed to load regions.");
                if(RegionsServer.SelectedRegion == null)
                {
                    BelriDex.Dialogs.MessageBoxWindow.PromptData prompt = BelriDex.Dialogs.MessageBoxWindow.PromptData.Create(BelriDex.Translations.LaunchFailedTitle, BelriDex.Translations.RegionServerErrorMessage);
                    prompt.TopMost = true;
                    prompt.ShowDialog();
                    success = false;
                }
            }
            else
            {
                // After a good load, the saved region is swapped for the server's copy with the
                // same id, so its details are current. If the id is no longer listed, the saved
                // object is kept as it is.
                if (RegionsServer.SelectedRegion != null && RegionsServer.Instance.GetRegion(RegionsServer.SelectedRegion.id) != null)
                {
                    RegionsServer.SelectedRegion = RegionsServer.Instance.GetRegion(RegionsServer.SelectedRegion.id);
                }
            }

            return success;
        }

        public static void CheckRememberMe()
        {
            logger?.Trace("CheckRememberMe");
            // something was saved so attempt to auto log in
            if (!string.IsNullOrEmpty(PelvoZo.SystemSettings.rememberedUser))
            {
                // The result is not checked here. HandlePostLogin decides what to do from whether
                // MyAccount was set, and user settings are reloaded whether or not anyone was
                // remembered.
                AuthenticationModule.AffirmCredentials(PelvoZo.SystemSettings.rememberedUser);
                HandlePostLogin();

                LorvoniaAnalytics.TWAnalytics.RememberedLogin();
                CheckUpdates();
            }
            PelvoZo.UserSettings.ReloadSettings();
        }

        public static bool Login()
        {
            logger?.Trace("Attempting Login");
            // With no region chosen yet, the user picks one and the choice is saved at once. If
            // the dialog is closed without a choice, the check below returns false before any
            // sign-in is tried.
            if (RegionsServer.SelectedRegion == null)
            {
                RegionWindow window = new RegionWindow();
                window.ShowDialog();
                PelvoZo.SystemSettings.currentRegion = JsonConvert.SerializeObject(RegionsServer.SelectedRegion);
                PelvoZo.SystemSettings.Save();
            }

            if(RegionsServer.SelectedRegion == null)
            {
                return false;
            }

            string credentials = null;

            // The lambda captures the local credentials, so the value DoLogin writes through the
            // ref is visible here once the dialog's ShowDialog returns.
            UpdateDialog dialog = new UpdateDialog("Waiting for sign in", () =>
            {
                AuthenticationModule.DoLogin(null, ref credentials);
            });
            dialog.ShowDialog();
            bool success = AuthenticationModule.AffirmCredentials(credentials);
            if(!success && AuthenticationModule.FailureMessage != null)
            {
                BelriDex.Dialogs.MessageBoxWindow.ShowMessage(AuthenticationModule.FailureMessage, "Sign in failed");
            }
            // Runs even when sign-in failed. With no account, HandlePostLogin still sets up the
            // request client without identity, which keeps the client in a defined state.
            HandlePostLogin();

            if (AuthenticationModule.MyAccount != null)
            {
                bool rememberMe = PelvoZo.UserSettings.RememberMe;
                if (!PelvoZo.UserSettings.SuppressRememberMe)
                {
                    // The user is asked only while prompts are not suppressed. Result 0 is the
                    // first, Yes, button. Once the user suppresses the prompt, the RememberMe
                    // value stored with it is used without asking again.
                    MessageBoxWindow.PromptData prompt = MessageBoxWindow.PromptData.Create(BelriDex.Translations.RememberMe, string.Format(BelriDex.Translations.RememberMeMessage, string.Empty, ControlModule.AppName));
                    prompt.MakeYesNo();
                    prompt.ShowSuppress = true;
                    prompt.ShowDialog();
                    rememberMe = prompt.Result == 0;
                    PelvoZo.UserSettings.SuppressRememberMe = prompt.SuppressState;
                    PelvoZo.UserSettings.RememberMe = rememberMe;
                }

                if (rememberMe)
                {
                    // Stores the login data so that CheckRememberMe can sign in without the dialog
                    // on the next start. Choosing No clears any earlier value.
                    PelvoZo.SystemSettings.rememberedUser = TorveFen.LoginData;
                }
                else
                {
                    PelvoZo.SystemSettings.rememberedUser = null;
                }

                PelvoZo.SystemSettings.Save();
                PelvoZo.UserSettings.SaveSettings();

                CheckUpdates();
                CheckClickerSupport();
            }
            // The result is the one from AffirmCredentials. The remember-me and clicker steps
            // above depend instead on whether an account object exists.
            return success;
        }

        public static void CheckUpdates()
        {
            if (AuthenticationModule.MyAccount != null)
            {
                // No check for a new version has been made today
                if (System.DateTime.Now.Date != PelvoZo.SystemSettings.lastUpdateCheck.Date)
                {
                    // The last argument is the opposite of the user's auto-update setting.
                    BelriDex.Dialogs.UpdateWindow.AutoCheckUpdate(AppVersion, AppDirectory, true, !PelvoZo.UserSettings.AutoUpdateCheck);
                }
            }
        }

        public static void CheckClickerSupport()
        {
            // The remote-poll server runs only while the user setting allows clickers and the
            // platform supports it, and is stopped otherwise. This method is called again whenever
            // settings may have changed. A failure to start is logged and does not stop sign-in.
            if(PelvoZo.UserSettings.SupportsClickers && RemotePollServer.IsSupported)
            {
                try
                {
                    RemotePollServer.Start();
                }
                catch(Exception e)
                {
                    logger.Error(e, "Exception launching RemotePoll");
                }
            }
            else
            {
                RemotePollServer.Stop();
            }
        }

        public static bool Logout()
        {
            logger?.Trace("Attempting Logout");
            // A live session is ended before signing out. If ending it reports failure, the user
            // stays signed in and false is returned.
            if (PollingServer.Instance.ConnectedToSession)
            {
                if (!EndAnywhere(false))
                {
                    return false;
                }
            }

            // reset these values so they are not picked up when we just logged out
            lastResultsSessionId = null;
            lastCourseId = null;

            bool success = AuthenticationModule.Logout();

            LorvoniaAnalytics.TWAnalytics.LoggedOut();
            RemotePollServer.Stop();

            // Clears the request client's credentials and stops the settings server, so no later
            // request goes out with the old identity.
            PelriZa.JalraTix.Instance.ClearAuthentication();
            SettingsServer.Terminate();

            // Clears the remembered user even if the user chose remember-me, so the next start
            // will not sign in by itself.
            PelvoZo.SystemSettings.rememberedUser = null;
            PelvoZo.SystemSettings.Save();

            return success;
        }

        private static void HandlePostLogin()
        {
            if (AuthenticationModule.MyAccount != null)
            {
                // Makes the signed-in account the session's moderator, with the instructor role,
                // so the session can tell the moderator apart from participants.
                PollingSession.MyId = AuthenticationModule.MyAccount.LorvoniaId;
                PollingSession.SetModerator(new Participant() 
                { 
                    userId = AuthenticationModule.MyAccount.LorvoniaId, 
                    firstName = AuthenticationModule.MyAccount.FirstName, 
                    lastName = AuthenticationModule.MyAccount.LastName, 
                    email = AuthenticationModule.MyAccount.Email,
                    courseRole = CourseRole.INSTRUCTOR
                });

                LorvoniaAnalytics.TWAnalytics.SetRegion(TorveFen.GatewayServer);

                // The request client is built first because each server below is given
                // JalraTix.Instance. The polling server then needs the login cookies before it can
                // start sessions.
                JalraTix.Initialize(TorveFen.AuthCookie, TorveFen.IdentCookie, TorveFen.GatewayServer);
                PollingServer.Initialize(TorveFen.PollingServer, JalraTix.Instance);
                PollingServer.Instance.Authenticate(TorveFen.LoginCookies);
                SettingsServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                RosterServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                ContentServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                ResultsServer.Initialize(TorveFen.GatewayServer, JalraTix.Instance);
                AccountServer.Initialize(TorveFen.AccountServer, JalraTix.Instance);

                // Added again on each successful sign-in. The handler body is empty, so any number
                // of subscriptions has no effect.
                RosterServer.CourseChangedEvent += RosterServer_CourseChangedEvent;
                PelvoZo.UserSettings.ReloadSettings();
                CheckClickerSupport();

                // Course download is the last step, after every server it may rely on has been set
                // up.
                RosterServer.Instance.DownloadCourses();

                LorvoniaAnalytics.TWAnalytics.LoggedIn(AuthenticationModule.MyAccount.LorvoniaId);
                logger?.Trace("Logged in as " + AuthenticationModule.MyAccount.Email);
            }
            else
            {
                LorvoniaAnalytics.TWAnalytics.SetRegion(null);
                JalraTix.Initialize(TorveFen.AuthCookie, TorveFen.IdentCookie, TorveFen.GatewayServer);
            }
        }

		private static void RosterServer_CourseChangedEvent(object sender, EventArgs e)
		{
		}
        #endregion

        #region Session Startup/Shutdown
        public static void ShowResponseWare()
        {
            DojoPollingWindow.ShowWindow(true);
        }

		public static bool EndAnywhere(bool forceEnd)
		{
			// Ends a live session only when one is connected, and always stops any simulation.
			// Every path returns true.
			if (PollingServer.Instance != null)
			{
				if (PollingServer.Instance.ConnectedToSession)
				{
					EndResponseWareSession();
				}
			}
			PollingSources.Sources.EndSimulation();
			SessionStatusHasChanged();
			return true;
		}

        public static void StartResponseWareSession(string courseId, string courseName, ClassInfoModel classItem)
        {
            // Old participants, chat and questions are cleared before joining, so nothing from a
            // previous session carries over.
            PollingSession.Clear();
            var result = PollingServer.Instance.StartSession(courseId, classItem);
            if (result == JoinResult.SUCCESS)
            {
                // These eleven subscriptions are matched by removals in EndResponseWareSession and
                // ControlModule_SessionEnded. Any handler added here must be removed in both
                // places, or the next session will call it twice.
                PollingServer.Instance.ResponseReceived += ControlModule_ResponseReceived;
                PollingServer.Instance.PointResponseReceived += ControlModule_PointResponseReceived;
                PollingServer.Instance.ClearResponseReceived += ControlModule_ClearResponseReceived;
                PollingServer.Instance.ChatReceived += ControlModule_ChatReceived;
                PollingServer.Instance.ParticipantEventReceived += ControlModule_ParticipantEventReceived;
                PollingServer.Instance.TeamsEventReceived += ControlModule_TeamsEventReceived;
                PollingServer.Instance.ConnectionLost += ControlModule_ConnectionLost;
                PollingServer.Instance.ConnectionInterrupted += ControlModule_ConnectionInterrupted;
                PollingServer.Instance.ConnectionReestablished += ControlModule_ConnectionReestablished;
                PollingServer.Instance.SessionEndedUnexpectedly += ControlModule_SessionEnded;
                PollingServer.Instance.Reconnected += ControlModule_Reconnected;

                ControlModule.courseId = courseId;
                // Sets the current results id and the copy kept after the session ends in one
                // step. The same id is then given to the results server and to analytics.
                resultsSessionId = lastResultsSessionId = classItem.id;
                lastCourseId = courseId;
                lastSessionName = classItem.name;
                PelvoZo.AppData.CourseName = courseName;
                wasPolled = false;
                // Runs after the ids and course name are set, so anything it restores belongs to
                // this session.
                PollingSession.Recovery();

                ResultsServer.Instance.SetApplicationId(classItem.id);
                LorvoniaAnalytics.TWAnalytics.StartResponseWareSession(AuthenticationModule.MyAccount.LorvoniaId, courseId, resultsSessionId);

                // A remote-poll link that is already connected is pointed at the new join code
                // here. A link that connects later joins through RemotePollServer_StatusChanged.
                if (RemotePollServer.IsConnected)
                {
                    RemotePollServer.JoinSession(TorveFen.RemotePollServer, PollingServer.Instance.JoinCode);
                }
            }
            else if (result == JoinResult.SESSION_NOT_FOUND)
            {
                Common.ShowMessage(BelriDex.Translations.StartSessionError_NotAvailable);
            }
            else
            {
                Common.ShowMessage(BelriDex.Translations.StartSessionError_Failed);
            }
        }

        private static void ControlModule_Reconnected()
        {
            // Rejoins only when both the polling server and the remote-poll link are connected.
            if(PollingServer.IsServerConnected && RemotePollServer.IsConnected)
            {
                RemotePollServer.JoinSession(TorveFen.RemotePollServer, PollingServer.Instance.JoinCode);
            }
        }

        public static void EndResponseWareSession()
        {
            // Cleared before the end request is sent, so the course is forgotten even when ending
            // fails.
            courseId = null;

            var result = PollingServer.Instance.EndSession(null);

            // Handlers are removed only when ending succeeds, so a failed end keeps the session's
            // events working. Analytics and the status update below run in both cases.
            if (!result.Success)
            {
                Common.ShowMessage(BelriDex.Translations.EndSessionError_Failed);
            }
            else
            {
                PollingServer.Instance.ResponseReceived -= ControlModule_ResponseReceived;
                PollingServer.Instance.PointResponseReceived -= ControlModule_PointResponseReceived;
                PollingServer.Instance.ClearResponseReceived -= ControlModule_ClearResponseReceived;
                PollingServer.Instance.ChatReceived -= ControlModule_ChatReceived;
                PollingServer.Instance.ParticipantEventReceived -= ControlModule_ParticipantEventReceived;
                PollingServer.Instance.TeamsEventReceived -= ControlModule_TeamsEventReceived;
                PollingServer.Instance.ConnectionLost -= ControlModule_ConnectionLost;
                PollingServer.Instance.ConnectionInterrupted -= ControlModule_ConnectionInterrupted;
                PollingServer.Instance.ConnectionReestablished -= ControlModule_ConnectionReestablished;
                PollingServer.Instance.SessionEndedUnexpectedly -= ControlModule_SessionEnded;
                PollingServer.Instance.Reconnected -= ControlModule_Reconnected;
            }
            LorvoniaAnalytics.TWAnalytics.EndSession(false);
            SessionStatusHasChanged();
        }

        private static void SessionStatusHasChanged()
        {
            // When the session is still connected, the remote-poll link is pointed at the current
            // join code again. When it is not connected, nothing is done.
            if(PollingServer.Instance.ConnectedToSession)
            {
                if (RemotePollServer.IsConnected)
                {
                    RemotePollServer.JoinSession(TorveFen.RemotePollServer, PollingServer.Instance.JoinCode);
                }
            }
        }

        internal static void ControlModule_ResponseReceived(string userId, string deviceID, string[] response, DateTime timeStamp)
        {
            // Answers that arrive while no question is open are dropped, and the timestamp is not
            // used. Example: a reply that comes in after EndPolling has set pollingQuestion to
            // null is lost.
            if (pollingQuestion != null)
            {
                pollingQuestion.AddResponse(userId, deviceID, response);
            }
        }

        internal static void ControlModule_PointResponseReceived(string userId, string deviceID, PointModel response, DateTime timeStamp)
        {
            // Only hotspot questions take point answers. The type check comes first, so the cast
            // cannot fail.
            if (pollingQuestion != null && pollingQuestion.QuestionType == TWQuestionType.HotSpot)
            {                
                ((TWHotSpotQuestion)pollingQuestion).AddPointResponse(userId, deviceID, response);
            }
        }

        private static void ControlModule_ClearResponseReceived(string userId, string deviceId, DateTime timeStamp)
        {
            if (pollingQuestion != null)
            {
                // Removes the answers recorded for that user. The device id and timestamp are not
                // used.
                pollingQuestion.ClearResponse(userId);
            }
        }

        private static void ControlModule_ChatReceived(SessionChatMessage chatMessage)
        {
            // Chat is added on the UI thread. If UIContext was never captured, the
            // null-conditional skips the post and the message is dropped.
            UIContext?.Post(_ =>
            {
                PollingSession.AddChatMessage(chatMessage);
            }, null);
        }

        internal static void ControlModule_ParticipantEventReceived(ParticipantMessage newEvent)
        {
            // Joins and departures are told apart by the type string, and a join is cast to the
            // message class that carries the participant. Any other type is ignored.
            switch (newEvent.type)
            {
                case "PARTICIPANT_JOIN_SESSION":
                    {
                        PollingSession.AddParticipant(((ParticipantJoinMessage)newEvent).participant);
                        break;
                    }
                case "PARTICIPANT_LEFT_SESSION":
                    {
                        PollingSession.ParticipantLeft(newEvent.userId);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private static void ControlModule_TeamsEventReceived(SessionTeamsEnabledMessage newEvent)
        {
            PollingSession.AddPollingTeams(newEvent.teams);
        }

        internal static void ControlModule_ConnectionLost(string reason, out bool userRetry)
        {
            // The out value tells the polling server whether to try again. It is true only when
            // the dialog returns true; false or null both mean no retry.
            userRetry = ConnectionWarningWindow.ShowDisconnected() == true;
        }

        internal static void ControlModule_ConnectionInterrupted()
        {
            ConnectionWarningWindow.ShowReconnecting();
        }

        internal static void ControlModule_ConnectionReestablished()
        {
            // The window is updated only if the reconnecting warning is showing, so a restored
            // connection that was never reported as lost shows nothing.
            if(ConnectionWarningWindow.IsShowing())
            {
                ConnectionWarningWindow.Reestablished(UIContext);
            }            
        }

        /// <summary>
        /// Called when the server ends the session unexpectedly. It does the same teardown as
        /// EndResponseWareSession without sending an end request, and always removes the handlers
        /// because the session is already gone.
        /// </summary>
        internal static void ControlModule_SessionEnded(string reason)
        {
            ConnectionWarningWindow.Terminate();
            LorvoniaAnalytics.TWAnalytics.EndSession(false);
            SessionStatusHasChanged();
            DojoPollingWindow.HideWindow();

            PollingServer.Instance.ResponseReceived -= ControlModule_ResponseReceived;
            PollingServer.Instance.PointResponseReceived -= ControlModule_PointResponseReceived;
            PollingServer.Instance.ClearResponseReceived -= ControlModule_ClearResponseReceived;
            PollingServer.Instance.ChatReceived -= ControlModule_ChatReceived;
            PollingServer.Instance.ParticipantEventReceived -= ControlModule_ParticipantEventReceived;
            PollingServer.Instance.TeamsEventReceived -= ControlModule_TeamsEventReceived;
            PollingServer.Instance.ConnectionLost -= ControlModule_ConnectionLost;
            PollingServer.Instance.ConnectionInterrupted -= ControlModule_ConnectionInterrupted;
            PollingServer.Instance.ConnectionReestablished -= ControlModule_ConnectionReestablished;
            PollingServer.Instance.SessionEndedUnexpectedly -= ControlModule_SessionEnded;
            PollingServer.Instance.Reconnected -= ControlModule_Reconnected;

            // The polling window is closed only if it is visible.
            if (anywhereWindow != null && anywhereWindow.Visibility == System.Windows.Visibility.Visible)
            {
                anywhereWindow.Close();
            }

            // A null reason ends the session without showing a message. Any other text is shown as
            // the body of the prompt.
            if (reason != null)
            {
                MessageBoxWindow.PromptData error = MessageBoxWindow.PromptData.Create(BelriDex.Translations.MobileSessionEnded, reason);
                error.ShowDialog();
            }
        }
        #endregion

        #region Polling
        /// <summary>
        /// A question opens in one of two cases: a connected live session that is not CLOSED, or a
        /// running simulation. Otherwise nothing opens, and the method returns whatever
        /// pollingQuestion already held, which is null when no question is open.
        /// </summary>
        public static TWBaseQuestion StartPolling(TWQuestionModel questionData)
        {
            bool started = false;
            // A session that is connected but already in the CLOSED state cannot poll.
            if(PollingServer.Instance.ConnectedToSession && PollingServer.Instance.CurrentState != SessionState.CLOSED)
            {
                pollingQuestion = TWBaseQuestion.CreateQuestion(questionData);
                wasPolled = true;
                logger?.Trace("Polling question '" + pollingQuestion.Text + "'");

                pollingQuestion.Anonymous = isAnonymous;
                // The image is uploaded before the poll starts, so the question sent out can point
                // to the stored file. If the upload fails, an error is shown and null is returned
                // without starting the poll.
                if (pollingQuestion.ImageData != null)
                {
                    try
                    {
                        var fileId = PelriZa.Servers.ContentServer.Instance.FileStackUpload("image.jpg", pollingQuestion.ImageData);

                        pollingQuestion.ImageFileId = fileId;
                    }
                    catch(Exception)
                    {
                        MessageBoxWindow.ShowMessage(BelriDex.Translations.ImageUploadFailed, BelriDex.Translations.PollingFailed);
                        ValvoTia.Session.PollingSession.PollingQuestion = null;
                        return null;
                    }
                }
                // The polling id comes from the live server. In simulation a random GUID is used
                // instead, so later calls that take a polling id work the same way in both cases.
                pollingQuestion.PollingId = PollingServer.Instance.StartPolling(pollingQuestion.ResponseWareQuestion);
                started = true;
            }
            else if(PollingSources.Sources.UsingSimulation)
            {
                pollingQuestion = TWBaseQuestion.CreateQuestion(questionData);
                pollingQuestion.PollingId = Guid.NewGuid().ToString();
                started = true;
            }

            if(started)
            {
                PollingSession.PollingQuestion = pollingQuestion;
                PollingSession.AddPolledQuestion(pollingQuestion);
                // Every started question is recorded in the session's history and opened in the
                // active polling source, live or simulated.
                PollingSources.Sources.OpenPolling(UIContext);

                // The countdown time is reported only while the countdown panel is visible, and 0
                // otherwise. This reads anywhereWindow, so the window must exist when polling
                // starts.
                LorvoniaAnalytics.TWAnalytics.PollingOpened(pollingQuestion.AnalyticType, pollingQuestion.PollingId, PelvoZo.UserSettings.ResultsDisplayAW.ToString(), GetChartType(pollingQuestion.AnalyticType), PelvoZo.UserSettings.ChartValueFormatAW.ToString(),
                    anywhereWindow.pnlCountdown.Visibility == System.Windows.Visibility.Visible ? PelvoZo.UserSettings.CountdownTimeAW : 0,
                    pollingQuestion.QuestionType == TWQuestionType.TrueOrFalse);
            }
            return pollingQuestion;
        }

        /// <summary>
        /// Maps the analytics type name to a chart name. Example: "WordCloudSlideV2" gives
        /// "WORD_CLOUD", while any unlisted type, such as "TrueFalseSlide", gives "GRID".
        /// </summary>
        private static string GetChartType(string analyticType)
        {
            if(analyticType == "MultipleChoiceSlide")
            {
                return "VERTICAL";
            }
            else if(analyticType == "WordCloudSlideV2")
            {
                return "WORD_CLOUD";
            }
            else if (analyticType == "HotSpot")
            {
                return "HOTSPOT";
            }
            else
            {
                return "GRID";
            }
        }

        /// <summary>
        /// A question must be open, because its text is read before any check.
        /// </summary>
        public static TWBaseQuestion EndPolling()
        {       
            TWBaseQuestion question = pollingQuestion;
            logger?.Trace("Ending polling on '" + question.Text + "'");
            if (PollingServer.Instance.ConnectedToSession)
            {
                // The first argument is true when nobody has answered, for example ResponderCount
                // 0, and false once at least one participant has responded.
                if (pollingQuestion.ResponderCount == 0)
                {
                    PollingServer.Instance.EndPolling(true, null);
                }
                else
                {
                    PollingServer.Instance.EndPolling(false, null);
                }
            }
            PollingSources.Sources.ClosePolling();
            LorvoniaAnalytics.TWAnalytics.PollingClosed();            
            // Both the module's field and the session's copy are cleared, so answers that arrive
            // later are dropped. The returned question still holds the answers it collected.
            pollingQuestion = null;
            ValvoTia.Session.PollingSession.PollingQuestion = null;

            return question;
        }

        /// <summary>
        /// Charts go to participants only when the user enabled this, polling has stopped and a live
        /// session is connected (not in a simulation).
        /// Multiple-choice questions build results with the last flag true; other non-hotspot types
        /// use false. Hotspots use their own call.
        /// </summary>
        public static void ShowResults(TWBaseQuestion question)
        {
            // Reads anywhereWindow.IsPolling, so the window must exist. Only the multiple-choice
            // branch returns early; the other two reach the end of the method anyway.
            if(PelvoZo.UserSettings.SendChartsToParticipantsAW && anywhereWindow.IsPolling == false && PollingServer.Instance.ConnectedToSession)
            {
                if(question is TWMultipleChoiceQuestion)
                {
                    PollingServer.Instance.ShowResults(question.PollingId, question.BuildResponseWareResults(anywhereWindow, true));
                    return;
                }
                else if(question is TWHotSpotQuestion)
                {
                    PollingServer.Instance.ShowHotspotResults(question.PollingId, false);
                }
                else
                {
                    PollingServer.Instance.ShowResults(question.PollingId, question.BuildResponseWareResults(anywhereWindow, false));
                }
            }
        }
        #endregion
    }
}
