using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Drawing = System.Drawing;
using NLog;
using TalsaLix.Utilities;
using PelvoZo;
using System.Net;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using ValvoTia.Session;
using TalsaLix.TaskPane;
using DojoPolling;
using BelriDex.Dialogs;

namespace TalsaLix
{
    /// <summary>
    /// The add-in component that handles initialization, lifecycle and the ribbon UI callbacks
    /// </summary>
    [Guid("E42B2F92-73E7-46A3-B49B-63B451A7DD31"), ProgId("_TalsaLix.Connect")]
    public class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region Add-in initialization

        private static Logger logger;
        public static Connect instance;

        void ICustomTaskPaneConsumer.CTPFactoryAvailable(ICTPFactory CTPFactoryInst)
        {
            TaskPaneModule.myCTPFactoryInst = CTPFactoryInst;
            TaskPaneModule.CreateTaskPane();
        }

        void IDTExtensibility2.OnAddInsUpdate(ref System.Array custom)
        {
            logger?.Info("OnAddInsUpdate");

            // Warn early on about duplicate add-in installations
            PPConvenience.ShouldBlockLoad();
        }

        void IDTExtensibility2.OnBeginShutdown(ref System.Array custom)
        {
            logger?.Info("OnBeginShutdown");

            // When a session is live, the user is asked whether to end it before PowerPoint shuts
            // down. Yes (0) ends it; either way dirty settings are saved below.
            if (PollingServer.Instance != null && PollingServer.Instance.ConnectedToSession)
            {
                var result = MessageBoxWindow.PromptData.Create(BelriDex.Translations.EndSessionTitle, Translations.ExitConfirmationMessage);
                result.MakeYesNo();
                result.ShowDialog();

                if (result.Result == 0)
                {
                    ControlModule.EndResponseWare(true);
                }
            }

            if (SystemSettings.IsDirty)
            {
                SystemSettings.Save();
            }
        }

        void IDTExtensibility2.OnConnection(Object Application, ext_ConnectMode ConnectMode, Object AddInInst, ref System.Array custom)
        {
            Exception ex = null;
            try
            {
                // Forces WPF to render in software for every window the add-in opens in the
                // PowerPoint process.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                instance = this;

                // Logging must be initialized before the logger is fetched. Callbacks use
                // "logger?." because this can fail or not yet have run.
                Logging.Initialize();
                logger = NLog.LogManager.GetCurrentClassLogger();
                logger.Info("OnConnection");

                // Hold onto our PowerPoint Application
                ControlModule.powerPointApp = (Microsoft.Office.Interop.PowerPoint.Application)Application;
                foreach (COMAddIn addIn in ControlModule.powerPointApp.COMAddIns)
                {
                    logger.Info($"AddIn {addIn.Description} detected, installed is {addIn.Connect}");
                }

                // When LorvoniaPoint desktop is already loaded, the application reference is
                // dropped and the exception is thrown only after the try block, so that case skips
                // the launch-failed message box.
                if (PPConvenience.IsLorvoniaPoint6Loaded())
                {
                    ControlModule.powerPointApp = null;
                    ex = new Exception("LorvoniaPoint desktop loaded.");
                }
                else
                {
                    // Sets the UI culture from PowerPoint's UI language, so translated strings
                    // follow the Office language rather than the Windows one.
                    int languageId = ControlModule.powerPointApp.LanguageSettings.LanguageID[MsoAppLanguageID.msoLanguageIDUI];
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(languageId);

                    ControlModule.Initialize();
                    SystemSettings.Load();

                    // Everything that talks to the service (showbar, remembered sign-in, stored
                    // analytics upload) runs only after the region server is set up.
                    if (ControlModule.SetupRegion())
                    {
                        ControlModule.showbar = new Dialogs.DojoShowbarWindow();
                        ControlModule.CheckRememberMe();

                        LorvoniaAnalytics.TWAnalytics.StartStoredUpload();
                    }
                    else
                    {
                        ex = new Exception("Unable to connect with Region Server.");
                    }
                }
            }
            catch (Exception except)
            {
                // The message carries one level of inner exception with its stack trace; deeper
                // causes are not shown.
                string message = except.Message + "\n" + except.StackTrace;
                if (except.InnerException != null)
                {
                    message += "\nCaused by\n" + except.InnerException.Message + "\n" + except.InnerException.StackTrace;
                }

                Common.ShowMessage(message, Translations.LaunchFailedTitle);
                // Rethrowing with "throw except" resets the stack trace seen by the caller. The
                // message box above still shows the original trace.
                throw except;
            }

            if (ex != null)
            {
                throw ex;
            }
        }

        void IDTExtensibility2.OnDisconnection(ext_DisconnectMode RemoveMode, ref System.Array custom)
        {
            // logger is null here if OnConnection failed before it was assigned, and this line
            // would then throw.
            logger.Trace("OnDisconnection");

            ControlModule.Terminate();
            ControlModule.powerPointApp = null;
        }

        void IDTExtensibility2.OnStartupComplete(ref System.Array custom)
        {
            logger.Trace("OnStartupComplete");
        }

        /// <summary>
        /// Handles the OnLoad event from the ribbon UI.
        /// </summary>
        /// <param name="ribbonUI">The Microsoft.Office.Core.IRibbonUI object that loaded the XML markup for the customized UI.</param>
        public void onRibbonLoad(IRibbonUI ribbonUI)
        {
            logger.Trace("OnRibbonLoad");

            ControlModule.ribbon = ribbonUI;
            if (SystemSettings.makeEchoPollDefaultTab)
            {
                ribbonUI.ActivateTab("Main.Tab");
            }
        }

        #endregion Add-in initialization
        #region Add-in UI

        /// <summary>
        /// Sets the RibbonX UI XML for this add-in.
        /// </summary>
        /// <param name="RibbonID">The Microsoft.Office.Core.IRibbonUI object that loaded the XML markup for the customized UI.</param>
        /// <returns>The string with the UI markup.</returns>
        string IRibbonExtensibility.GetCustomUI(string RibbonID)
        {
            return UserInterface.RibbonGenerator.Create();
        }

        /// <summary>
        /// Determines if a UI object is in an enabled state.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>Returns TRUE if the UI control specified by the 'control' context object should be enabled, otherwise FALSE.</returns>
        public bool callbackGetEnabled(IRibbonControl control)
        {
            // Sign in/out is always enabled so a signed-out user can reach it.
            if (control.Id == "Login.Button")
                return true;

            bool isEnabled = true;
            switch (control.Id)
            {
                case "Account.Button":
                    isEnabled = PelriZa.AuthenticationModule.MyAccount != null;
                    break;

                case "Reports.Menu":
                    isEnabled = PelriZa.AuthenticationModule.MyAccount != null;
                    break;
            }

            return isEnabled;
        }

        /// <summary>
        /// Determines if a UI object is in a visible state.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>TRUE if the UI control specified by the 'control' context object should be visible, otherwise FALSE.</returns>
        public bool callbackGetVisible(IRibbonControl control)
        {
            // Nullable, because the position items take their value from a possibly null
            // selection. GetValueOrDefault hides them when there is no selection.
            bool? isVisible = true;

            switch (control.Id)
            {
                case "Connect.Button":
                    // While simulating, the connect and simulate buttons are hidden, and
                    // disconnect, chat, participants and responses are forced visible whatever the
                    // server state.
                    if (PollingSources.Sources.UsingSimulation)
                        return false;

                    isVisible = PollingServer.Instance == null ? true : !PollingServer.Instance.ConnectedToSession;
                    break;

                case "Simulate.Button":
                    if (PollingSources.Sources.UsingSimulation)
                        return false;

                    isVisible = PollingServer.Instance == null ? true : !PollingServer.Instance.ConnectedToSession;
                    break;

                case "Receivers.Button":
                    // Receivers need both a signed-in account and remote-poll support.
                    isVisible = PelriZa.AuthenticationModule.MyAccount != null && RemotePollLib.RemotePollServer.IsSupported;
                    break;

                case "Disconnect.Button":
                    if (PollingSources.Sources.UsingSimulation)
                        return true;

                    isVisible = PollingServer.Instance == null ? false : PollingServer.Instance.ConnectedToSession;
                    break;

                case "Chat.Button":
                case "Participants.Button":
                case "Responses.Button":
                    if (PollingSources.Sources.UsingSimulation)
                        return true;

                    isVisible = PollingServer.Instance == null ? false : PollingServer.Instance.ConnectedToSession;
                    break;

                case "SaveGroupPosition.MenuItem":
                case "SaveFreeformPosition.MenuItem":
                case "SaveShapePosition.MenuItem":
                    isVisible = ControlModule.LastSelection?.CanSavePosition;
                    break;

                case "ClearGroupPosition.MenuItem":
                case "ClearFreeformPosition.MenuItem":
                case "ClearShapePosition.MenuItem":
                    isVisible = ControlModule.LastSelection?.CanClearPosition;
                    break;
            }

            return isVisible.GetValueOrDefault(false);
        }

        /// <summary>
        /// Gets the display label for a UI object.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>The label for the UI control specified by the 'control' context object.</returns>
        public string callbackGetLabel(IRibbonControl control)
        {
            var label = string.Empty;

            switch (control.Id)
            {
                case "Login.Button":
                    if (PelriZa.AuthenticationModule.MyAccount != null)
                    {
                        label = Translations.SignOut;
                    }
                    else
                    {
                        label = Translations.SignIn;
                    }
                    break;

                case "Connect.Button":
                    if (DojoPolling.PollingServer.Instance == null ? false : DojoPolling.PollingServer.Instance.ConnectedToSession)
                    {
                        label = Translations.ConnectionStatus;
                    }
                    else
                    {
                        label = Translations.Connect;
                    }
                    break;
            }

            return label;
        }

        /// <summary>
        /// Gets the screentip for a UI object.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>The screentip label for the UI control specified by the 'control' context object.</returns>
        public string callbackGetScreenTip(IRibbonControl control)
        {
            var screentip = string.Empty;

            switch (control.Id)
            {
                case "Login.Button":
                    if (PelriZa.AuthenticationModule.MyAccount != null)
                    {
                        screentip = Translations.SignOutTip;
                    }
                    else
                    {
                        screentip = Translations.SignInTip;
                    }
                    break;

                case "Connect.Button":
                    if (PelriZa.AuthenticationModule.MyAccount != null)
                    {
                        // PollingServer.Instance is checked for null as in the visibility and
                        // label callbacks.
                        if (DojoPolling.PollingServer.Instance == null ? false : DojoPolling.PollingServer.Instance.ConnectedToSession)
                        {
                            screentip = Translations.SessionInformationTip;
                        }
                        else
                        {
                            screentip = Translations.ConnectTip;
                        }
                    }
                    else
                    {
                        screentip = Translations.MustLoginTip;
                    }
                    break;

                case "Disconnect.Button":
                    // Both branches give the same tip, so wasPolled has no effect on the
                    // screentip.
                    if (ControlModule.wasPolled)
                    {
                        screentip = Translations.SaveTip;
                    }
                    else
                    {
                        screentip = Translations.SaveTip;
                    }
                    break;

                case "Account.Button":
                    if (PelriZa.AuthenticationModule.MyAccount != null)
                    {
                        screentip = Translations.UserInfoTip;
                    }
                    else
                    {
                        screentip = Translations.MustLoginTip;
                    }
                    break;
            }

            return screentip;
        }

        /// <summary>
        /// Gets the image to use for a UI object.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>The 32x32 icon to display on the UI control specified by the 'control' context object.</returns>
        public Drawing.Bitmap callbackGetImage(IRibbonControl control)
        {
            Drawing.Bitmap image = null;
            String text = null;
            bool resize = true;

            switch (control.Id)
            {
                case "Login.Button":
                    if (PelriZa.AuthenticationModule.MyAccount != null)
                    {
                        image = global::TalsaLix.Properties.Resources.signout;
                    }
                    else
                    {
                        image = global::TalsaLix.Properties.Resources.signin;
                    }
                    break;

                case "Insert.Menu":
                    image = global::TalsaLix.Properties.Resources.addnew;
                    break;

                case "Settings.Button":
                    image = global::TalsaLix.Properties.Resources.preferences;
                    break;

                case "Feedback.Button":
                    image = global::TalsaLix.Properties.Resources.feedback;
                    break;

                case "Account.Button":
                    // The avatar may still be loading. In that case a one-shot handler is attached
                    // so the ribbon refreshes this button once the avatar changes, and the default
                    // profile image shows meanwhile.
                    if (PelriZa.AuthenticationModule.MyAccount != null && PelriZa.AuthenticationModule.MyAvatar.Avatar != null)
                    {
                        image = BitmapImage2Bitmap(PelriZa.AuthenticationModule.MyAvatar.Avatar);
                    }
                    else if (PelriZa.AuthenticationModule.MyAccount != null)
                    {
                        // This can run on every image refresh before the avatar arrives, so the
                        // handler may be attached more than once. Each copy removes only itself
                        // when it fires.
                        PelriZa.AuthenticationModule.MyAvatar.PropertyChanged += MyAvatar_PropertyChanged;
                        image = global::TalsaLix.Properties.Resources.profile;
                    }
                    else
                    {
                        image = global::TalsaLix.Properties.Resources.profile;
                    }
                    break;

                case "TaskPane.Button":
                    image = global::TalsaLix.Properties.Resources.options;
                    break;

                case "Receivers.Button":
                    if (RemotePollLib.RemotePollServer.IsConnected)
                    {
                        image = global::TalsaLix.Properties.Resources.receivers;
                    }
                    else
                    {
                        image = global::TalsaLix.Properties.Resources.noreceivers;
                    }
                    break;

                case "Connect.Button":
                    image = global::TalsaLix.Properties.Resources.start;
                    break;

                case "Simulate.Button":
                    image = global::TalsaLix.Properties.Resources.simulate;
                    break;

                case "Disconnect.Button":
                    image = global::TalsaLix.Properties.Resources.end;
                    break;

                case "Responses.Button":
                    image = global::TalsaLix.Properties.Resources.results;
                    break;

                case "Reports.Menu":
                    image = global::TalsaLix.Properties.Resources.reports;
                    break;

                case "Participants.Button":
                    image = global::TalsaLix.Properties.Resources.learners;
                    break;

                case "Help.Button":
                    image = global::TalsaLix.Properties.Resources.help;
                    break;

                case "Debug.Button":
                    image = (Drawing.Bitmap)RenriBex.LorvoniaIcon.getIcon(RenriBex.LorvoniaIcon.LorvoniaIconEnum.IC_BUG_REPORT, 1.0f);
                    image = RenriBex.DrawingCommon.ScaleImageSize(image, 56, 56);
                    break;

                case "Chat.Button":
                    image = global::TalsaLix.Properties.Resources.chat;
                    // The badge text is capped at "99+", so it stays three characters at most;
                    // zero unread shows no badge.
                    if (ValvoTia.Session.PollingSession.UnreadChat > 99)
                    {
                        text = "99+";
                    }
                    else if (ValvoTia.Session.PollingSession.UnreadChat > 0)
                    {
                        text = ValvoTia.Session.PollingSession.UnreadChat.ToString();
                    }
                    break;

                case "HotSpot.Button":
                    image = global::TalsaLix.Properties.Resources.bullseye_pointer_regular;
                    // Icons with resize off are used as stored and never get a badge.
                    resize = false;
                    break;

                case "MultipleChoice.Button":
                    image = global::TalsaLix.Properties.Resources.list_radio_solid;
                    resize = false;
                    break;

                case "MultipleResponse.Button":
                    image = global::TalsaLix.Properties.Resources.list_check_regular;
                    resize = false;
                    break;

                case "ShortAnswer.Button":
                    image = global::TalsaLix.Properties.Resources.pen_to_square_regular;
                    resize = false;
                    break;

                case "WordCloud.Button":
                    image = global::TalsaLix.Properties.Resources.cloud_word_regular;
                    resize = false;
                    break;

                case "NumericResponse.Button":
                    image = global::TalsaLix.Properties.Resources.calculator_regular;
                    resize = false;
                    break;

                case "TrueFalse.Button":
                    image = global::TalsaLix.Properties.Resources.spell_check_regular;
                    resize = false;
                    break;

                case "ParticipantLeader.Button":
                    image = global::TalsaLix.Properties.Resources.user_group_crown_regular;
                    resize = false;
                    break;

                case "TeamLeader.Button":
                    image = global::TalsaLix.Properties.Resources.trophy_star_regular;
                    resize = false;
                    break;

                case "TeamMVP.Button":
                    image = global::TalsaLix.Properties.Resources.medal_regular;
                    resize = false;
                    break;

                case "JoinSlide.Button":
                    image = global::TalsaLix.Properties.Resources.qrcode_regular;
                    resize = false;
                    break;
            }

            // Images are padded to 80x80 and then scaled to 64x64, so non-square resources keep
            // their aspect ratio. Badges apply only on this path.
            if (image != null && resize)
            {
                image = RenriBex.DrawingCommon.FixImageSize(image, 80, 80);
                image = RenriBex.DrawingCommon.ScaleImageSize(image, 64, 64);

                if (text != null)
                {
                    // Combines an alpha of 255 with the RGB of the given constant, so the badge is
                    // fully opaque.
                    var backColor = Drawing.Color.FromArgb(255, Drawing.Color.FromArgb(unchecked((int)0xD5006C)));
                    image = RenriBex.DrawingCommon.BadgeImage(image, text, backColor, Drawing.Color.White);
                }
            }

            return image;
        }

        /// <summary>
        /// Handles the property changed event of the current user's avatar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MyAvatar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Removes itself after the first change, so the account image is refreshed only once
            // per subscription.
            ControlModule.ribbon.InvalidateControl("Account.Button");
            PelriZa.AuthenticationModule.MyAvatar.PropertyChanged -= MyAvatar_PropertyChanged;
        }

        /// <summary>
        /// Converts a <see cref="BitmapImage"/> to a <see cref="System.Drawing.Bitmap"/>.
        /// </summary>
        /// <param name="bitmapImage">The bitmap image.</param>
        /// <returns><see cref="System.Drawing.Bitmap"/></returns>
        private Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            // Round-trips the WPF image through BMP in memory to get a System.Drawing bitmap, then
            // crops it to a circle for the account button.
            using (var outStream = new System.IO.MemoryStream())
            {
                var enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                return RenriBex.DrawingCommon.CircleCropImage(new Drawing.Bitmap(outStream));
            }
        }

        /// <summary>
        /// Gets the display state of a UI object when implementing a toggle button.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>TRUE if the UI control specified by the 'control' context object is enabled, otherwise FALSE.</returns>
        public bool callbackGetPressed(IRibbonControl control)
        {
            var pressed = false;
            switch (control.Id)
            {
                case "TaskPane.Button":
                    pressed = TaskPaneModule.customTaskPane == null ? false : TaskPaneModule.customTaskPane.Visible;
                    break;
            }

            return pressed;
        }

        // Action callback methods

        /// <summary>
        /// Called when an action is invoked on a UI object.
        /// </summary>
        /// <param name="control">he UI context control information.</param>
        /// <remarks>This callback expects a control from a Button control group.</remarks>
        public void callbackOnAction(IRibbonControl control)
        {
            logger.Trace("OnAction " + control.Id);

            switch (control.Id)
            {
                case "Login.Button":
                    if (PelriZa.AuthenticationModule.MyAccount != null)
                    {
                        ControlModule.Logout();
                    }
                    else
                    {
                        ControlModule.Login();
                    }
                    break;

                case "Receivers.Button":
                    var SettingsWindow = new BelriDex.Dialogs.ConnectionSettingsWindow();
                    SettingsWindow.ShowDialog();
                    break;

                case "Connect.Button":
                    ControlModule.ShowStartSession();
                    break;

                case "Simulate.Button":
                    new Dialogs.SimulateWindow().ShowDialog();
                    break;

                case "Disconnect.Button":
                    ControlModule.EndSession();
                    break;

                case "Account.Button":
                    System.Diagnostics.Process.Start(PelriZa.Servers.AccountServer.RequestUrl(PelriZa.Account.TorveFen.DojoInstructorServer + "usersettings/profile"));
                    break;

                case "Settings.Button":
                    var settings = new BelriDex.Dialogs.SettingsWindow(ControlModule.AppVersion, ControlModule.AppDirectory, true, false, ControlModule.applySlideChartSettings, ControlModule.applyCountdownSettings);
                    settings.ShowDialog();
                    if (BelriDex.Dialogs.SettingsWindow.ShutdownRequest)
                    {
                        PPConvenience.QuitPowerPoint();
                    }
                    break;

                case "About.Button":
                    var about = new BelriDex.Dialogs.AboutWindow(ControlModule.AppVersion, ControlModule.AppDirectory, false);
                    about.ShowDialog();
                    if (BelriDex.Dialogs.AboutWindow.ShutdownRequest)
                    {
                        PPConvenience.QuitPowerPoint();
                    }
                    break;

                case "MultipleChoice.Button":
                    PollingSlide.CreateSlide(Slides.TPSlideType.MultiChoiceSlide, null);
                    break;

                case "TrueFalse.Button":
                    PollingSlide.CreateSlide(Slides.TPSlideType.TrueFalse, null);
                    break;

                case "MultipleResponse.Button":
                    ((MultipleChoiceSlide)PollingSlide.CreateSlide(Slides.TPSlideType.MultiChoiceSlide, null)).IsMultipleResponse = true;
                    break;

                case "ShortAnswer.Button":
                    PollingSlide.CreateSlide(Slides.TPSlideType.ShortAnswerSlide, null);
                    break;

                case "WordCloud.Button":
                    PollingSlide.CreateSlide(Slides.TPSlideType.WordCloudSlideV2, null);
                    break;

                case "NumericResponse.Button":
                    PollingSlide.CreateSlide(Slides.TPSlideType.NumericSlide, null);
                    break;

                case "HotSpot.Button":
                    HotSpotSlide.InsertSlide();
                    break;

                case "ParticipantLeader.Button":
                    LeaderSlide.CreateSlide(Slides.TPSlideType.DojoParticipantLeaderboardSlide);
                    break;

                case "TeamLeader.Button":
                    LeaderSlide.CreateSlide(Slides.TPSlideType.DojoTeamLeaderboardSlide);
                    break;

                case "TeamMVP.Button":
                    LeaderSlide.CreateSlide(Slides.TPSlideType.DojoTeamMVPSlide);
                    break;

                case "JoinSlide.Button":
                    JoinSlide.CreateSlide();
                    break;

                case "Participants.Button":
                    Dialogs.ParticipantListWindow.ShowWindow();
                    break;

                case "Responses.Button":
                    Dialogs.ResultsWindow.ShowWindow();
                    break;

                case "Help.Button":
                    Process.Start("https://vendor.example/support/");
                    break;

                case "Feedback.Button":
                    Process.Start("https://feedback.example/poll");
                    break;

                case "Debug.Button":
                    DebugWindow.ShowWindow(ControlModule.UIContext, true);
                    break;

                case "Chat.Button":
                    Dialogs.ChatWindow.ShowWindow();
                    break;

                case "SaveGroupPosition.MenuItem":
                case "SaveFreeformPosition.MenuItem":
                case "SaveShapePosition.MenuItem":
                    ControlModule.LastSelection.SaveSizePosition();
                    break;

                case "ClearGroupPosition.MenuItem":
                case "ClearFreeformPosition.MenuItem":
                case "ClearShapePosition.MenuItem":
                    ControlModule.LastSelection.ClearSizePosition();
                    break;

                default:
                    // Dynamic menu ids carry their data. "Course.Button.<courseId>" opens that
                    // course's sessions page, and "Session.Button.<courseId>.<sessionId>" opens a
                    // session report.
                    if (control.Id.StartsWith("Course.Button."))
                    {
                        string courseId = control.Id.Replace("Course.Button.", "");
                        System.Diagnostics.Process.Start(PelriZa.Servers.AccountServer.RequestUrl(PelriZa.Account.TorveFen.DojoInstructorServer + "course/" + courseId + "/results/sessions"));
                    }
                    else if (control.Id.StartsWith("Session.Button"))
                    {
                        var ids = control.Id.Replace("Session.Button.", "").Split('.');
                        // An id that does not split into exactly two parts is ignored. This
                        // applies to any id containing an extra '.'.
                        if (ids.Length == 2)
                        {
                            System.Diagnostics.Process.Start(PelriZa.Servers.AccountServer.RequestUrl(PelriZa.Account.TorveFen.DojoInstructorServer + "course/" + ids[0] + "/results/" + ids[1] + "/report"));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when a toggle button's state is changed.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <param name="isPressed">TRUE if the UI control is toggled on, otherwise FALSE.</param>
        public void callbackOnToggle(IRibbonControl control, bool isPressed)
        {
            logger.Trace("OnToggle " + control.Id + " " + isPressed);

            switch (control.Id)
            {
                case "TaskPane.Button":
                    if (TaskPaneModule.customTaskPane != null)
                    {
                        TaskPaneModule.customTaskPane.Visible = isPressed;
                        // Invalidates the button so its pressed state is read again from the
                        // pane's actual visibility.
                        ControlModule.ribbon.InvalidateControl(control.Id);
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the state of a UI object that contains multiple items.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>Returns the zero-running index of the item in a drop-down or combo box that should be selected.</returns>
        public int callbackGetSelected(IRibbonControl control)
        {
            return 0;
        }

        /// <summary>
        /// Called when a control's state has been changed in the UI.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <param name="selectedId">The identifier of the single UI control selected from the action taken.</param>
        /// <param name="seletedIndex">The zero-running index of the single UI control selected from the action taken.</param>
        public void callbackOnSelectionChanged(IRibbonControl control, string selectedId, int seletedIndex)
        {
            logger.Trace("OnSelectionChanged " + control.Id + " " + selectedId);
            switch (control.Id)
            {
            }
        }

        /// <summary>
        /// Gets the number of items to display in the UI item. (large dropdown list)
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <returns>The item count of items to display in the dynamic list in the UI.</returns>
        public int callbackGetListCount(IRibbonControl control)
        {
            int count = 0;

            switch (control.Id)
            {
            }

            return count;
        }

        /// <summary>
        /// Gets the label text for each dynamically defined button item in the UI item.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <param name="index">The zero-based index of the item to display.</param>
        /// <returns>The label text for the specified dynamically defined button item.</returns>
        public string callbackGetListItemLabel(IRibbonControl control, ref int index)
        {
            string labelText = string.Empty;

            switch (control.Id)
            {
            }

            return labelText;
        }

        /// <summary>
        /// Gets the item identifier for each dynamically defined button item in the UI item.
        /// </summary>
        /// <param name="control">The UI context control information.</param>
        /// <param name="index">The zero-based index of the item to display.</param>
        /// <returns>The item identifier for the specified dynamically defined button item.</returns>
        public string callbackGetListItemId(IRibbonControl control, ref int index)
        {
            string labelId = string.Empty;

            switch (control.Id)
            {
            }

            return labelId;
        }

        public string callbackGetMenuContent(IRibbonControl control)
        {
            // Builds the reports menu XML on each open, with the recent session first and then one
            // button per course.
            var menubuilder = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
            var courses = PelriZa.Servers.RosterServer.Instance.Courses;

            // The recent session appears only when both the course and the session ids are known.
            if (!string.IsNullOrEmpty(ControlModule.lastResultsSessionId) && !string.IsNullOrEmpty(ControlModule.lastCourseId))
            {
                menubuilder.Append(string.Format("<menuSeparator id=\"sessionTitle\" title=\"{0}\" />", Translations.RecentSession));
                // Only the label is HTML-encoded; ids are inserted into the attribute as they are.
                menubuilder.Append(string.Format(@"<button id=""Session.Button.{0}.{1}"" label=""{2}"" onAction=""{3}"" />", ControlModule.lastCourseId, ControlModule.lastResultsSessionId, WebUtility.HtmlEncode(ControlModule.lastSessionName), "callbackOnAction"));
            }

            menubuilder.Append(string.Format("<menuSeparator id=\"courseTitle\" title=\"{0}\" />", Translations.Courses));

            // A null or empty course list gives a single disabled placeholder item, so the menu is
            // never left empty.
            if (courses == null || courses.Count == 0)
            {
                menubuilder.Append(string.Format(@"<button id=""Course.EmptyButton"" label=""{0}"" enabled=""false"" />", Translations.NoCourses));
            }
            else
            {
                // Reads Courses again rather than using the local checked above, so a list
                // replaced between the two reads is not covered by the null check.
                foreach (var course in PelriZa.Servers.RosterServer.Instance.Courses)
                {
                    menubuilder.Append(string.Format(@"<button id=""Course.Button.{0}"" label=""{1}"" onAction=""{2}"" />", course.id, WebUtility.HtmlEncode(course.name), "callbackOnAction"));
                }
            }

            menubuilder.Append("</menu>");
            return menubuilder.ToString();
        }

        #endregion
    }
}
