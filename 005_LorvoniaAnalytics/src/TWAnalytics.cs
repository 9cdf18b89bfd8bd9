using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PelriZa.Analytics;
using System.Threading.Tasks;
using PelriZa.Analytics.Models;
using PelriZa;
using PelriZa.Account;
using PelriZa.Servers;
using System.Globalization;
using NLog;
using LorvoniaAnalytics.Models;
using System.Net;
using System.Text;
using System.ComponentModel;
using System.Management;
using System.Net.NetworkInformation;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace LorvoniaAnalytics {
    //this file holds the core static class for interaction with LorvoniaAnalytics
    public static class TWAnalytics {
        internal static Logger logger = LogManager.GetCurrentClassLogger();

        private static string visitorId = Guid.NewGuid().ToString();

        //container for analytic data
        internal static TPWAnalyticsModel data = new TPWAnalyticsModel();
        //directory for storing offline analytics
        internal static string analyticsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll\\Analytics\\";
        //login data for current login
        internal static LoginAnalytics currentLogin = null;
        //the currently active PPT session
        internal static SessionAnalytics currentSession = null;
        //the currently active polled slide
        internal static LorvoniaSlideAnalytics currentSlide = null;
        //the version of the current app
        internal static string appVersion = null;
        internal static string powerPointVersion = null;
        internal static string appType = "Anywhere";
        internal static string regionUrl = null;
        internal static IsoDateTimeConverter datetimeConverter = new IsoDateTimeConverter();
        internal static BackgroundWorker worker = new BackgroundWorker();

        //The software ID of the current software being used.
        public static string SoftwareId {
            get { return data.software.software_id; }
        }

        //returns the current session, simulating one if needed.
        internal static SessionAnalytics ActiveSession {
            get {
                if (currentSession == null) {
                    // Reading ActiveSession never returns null through this path. A session is
                    // made on demand, with the current account's id or a null id when no one is
                    // signed in, so counters are never lost.
                    StartSimulatedSession(AuthenticationModule.MyAccount?.LorvoniaId);
                }
                return currentSession;
            }
        }

        public static void StartStoredUpload() {
            // Each call adds another DoWork handler to the same static worker. RunWorkerAsync
            // throws InvalidOperationException if the worker is still busy.
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerAsync();
        }

        //initializes the analytics tracker.
        //OS version, Platform, language, and Software version are static and cached at time of initializing.
        public static void Initialize(string AppVersion, string PPVersion) {
            try {
                appVersion = AppVersion;
                powerPointVersion = PPVersion == null ? string.Empty : PPVersion;
                // An empty or missing PowerPoint version marks the host as "Anywhere", and any
                // other value marks it as "PPT". This type is attached to hosted events.
                appType = powerPointVersion == string.Empty ? "Anywhere" : "PPT";
                // The software record is created after appVersion and powerPointVersion are set,
                // because its field initializers read those statics.
                data.software = new SoftwareAnalytics();
                // The MAC address of the first network interface the system lists becomes the
                // system id, so a change in interface order changes it. With no interfaces,
                // FirstOrDefault yields null and the next call throws NullReferenceException,
                // which the ManagementException handler below does not catch.
                PhysicalAddress PA = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault().GetPhysicalAddress();
                data.software.system_id = PA.ToString();
            }
            catch (ManagementException) {
                try {
                    // The processor id is read only if the MAC lookup threw a ManagementException.
                    // If this query also fails, system_id keeps its empty default.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

                    // Only the first processor returned is used, so machines with several sockets
                    // still produce one id.
                    foreach (ManagementObject queryObj in searcher.Get()) {
                        data.software.system_id = queryObj["ProcessorId"].ToString();
                        break;
                    }
                }
                catch (ManagementException) {

                }
            }
        }

        //Call on exitting.
        //Writes all analytics to offline storage.
        public static void Terminate() {
            // The whole in-memory model is serialized in one piece, including sessions and slides
            // that are still open. Their end_time values are whatever was last set.
            string analytics = JsonConvert.SerializeObject(data.BuildData, Formatting.Indented, new JsonConverter[] { datetimeConverter });
            if (!PushAnalytics(analytics)) {
                // Millisecond timestamps keep files written within the same second from colliding.
                // Worker_DoWork picks up files by the .log extension.
                String path = analyticsDirectory + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".log";
                // CreateDirectory does nothing if the folder already exists. It is needed before
                // the first write on a new profile.
                Directory.CreateDirectory(analyticsDirectory);
                File.WriteAllText(path, analytics);
            }
        }

        public static void SetRegion(string newRegionUrl) {
            // A null region turns off every hosted-analytics call, because IdentifyUser,
            // StartClass, PolledQuestion and TeamsCreated all return early when regionUrl is null.
            if (newRegionUrl == null) {
                regionUrl = null;
                return;
            }
            regionUrl = newRegionUrl.Replace("https://api.", "https://windows.desktop.");
        }

        //Background thread pushes stored analytics to the infrastructure.
        private static void Worker_DoWork(object sender, DoWorkEventArgs e) {
            // GetFiles throws DirectoryNotFoundException if nothing was ever saved and the folder
            // does not exist. This call is outside the per-file try block.
            string[] files = Directory.GetFiles(analyticsDirectory, "*.log");
            if (files.Length == 0)
                return;

            logger.Debug("Starting stored analytic upload for " + files.Length + " files");
            foreach (string path in files) {
                try {
                    string body = File.ReadAllText(path);
                    // A file is deleted only after a successful push, so a failed upload is
                    // retried on a later run.
                    if (PushAnalytics(body))
                        File.Delete(path);
                }
                catch (Exception ex) {
                    logger.Error(ex, "Exception attempting to upload stored analytics " + path);
                }
            }
            logger.Debug("Ending stored analytic upload");
        }

        //pushes an analytics body to the analytics gateway; true only when the server accepted it.
        private static bool PushAnalytics(string body) {
            // With no region or no signed-in API client there is nowhere to send, so the caller
            // keeps the records for a later run.
            if (RegionsServer.SelectedRegion == null || JalraTix.Instance == null)
                return false;
            try {
                JalraTix.Instance.Request(TorveFen.AnalyticsServer, "POST", "01", body);
                return true;
            }
            catch (Exception ex) {
                logger.Error(ex, "Failed to push analytics");
                return false;
            }
        }

        //records a presentation opened that was not created by LorvoniaPoint
        public static void OpenedPresentation() {
            data.software.presentations_opened++;
        }

        //records a presentation opened that was created by LorvoniaPoint
        public static void OpenedLorvoniaPointPresentation() {
            data.software.lorvoniapoint_presentations_opened++;
        }

        //records a presentation created.
        public static void CreatedPresentation() {
            data.software.presentations_created++;
        }

        //Creates login analytics for a given userID.
        //Only one login well recorded at a time, but it is possible to overrite a prior login without calling LoggedOut first.
        public static void LoggedIn(string userId) {
            // A new login closes the previous one, which gives it an end time and clears the
            // region. SetRegion therefore has to run after LoggedIn.
            if (currentLogin != null) {
                LoggedOut();
            }
            currentLogin = new LoginAnalytics(TWAnalytics.SoftwareId);
            currentLogin.user_id = userId;
            currentLogin.start_time = DateTime.Now;
            data.logins.Add(currentLogin);
            IdentifyUser();
        }

        //record that a user was logged in via remember me.
        public static void RememberedLogin() {
            if (currentLogin != null) {
                currentLogin.was_remembered = true;
            }
        }

        //Ends login tracking and clears the region.
        public static void LoggedOut() {
            // The region is cleared first, so hosted events stop as soon as logout starts.
            SetRegion(null);
            // Callers must ensure a login is active. With no current login, this line throws
            // NullReferenceException.
            currentLogin.end_time = DateTime.Now;
            currentLogin = null;
        }

        /*Creates a PPT session, ending any session that currently exists.
         */
        public static void StartSimulatedSession(string userId) {
            // Ending the old session with false records showbar_minimized as false, whatever state
            // the showbar was actually in.
            if (currentSession != null) {
                EndSession(false);
            }
            currentSession = new SessionAnalytics();
            currentSession.user_id = userId;
            currentSession.start_time = DateTime.Now;
            data.sessions.Add(currentSession);
        }

        /*Creates a ResponseWare session and begins tracking a new ResponseWare session.
         * Overrites any prior sessions.
         */
        public static void StartResponseWareSession(string userId, string courseId, string resultId) {
            if (currentSession != null) {
                EndSession(false);
            }
            currentSession = new SessionAnalytics();
            currentSession.user_id = userId;
            currentSession.course_id = courseId;
            currentSession.polling_session_id = resultId;
            currentSession.start_time = DateTime.Now;
            data.sessions.Add(currentSession);
        }

        /*Ends the current session, recording whether the showbar was collapsed.
         */
        public static void EndSession(bool showbarCollapsed = false) {
            if (currentSession != null) {
                currentSession.end_time = DateTime.Now;
                currentSession.showbar_minimized = showbarCollapsed;
            }
            // Clearing the session means the next ActiveSession read starts a new simulated
            // session.
            currentSession = null;
        }

        //records clicking "new poll" from a polled slide.
        public static void RepollClick() {
            ActiveSession.repoll_clicks++;
        }

        //records adding a custom question to a question slide.
        public static void CustomQuestionInsert() {
            ActiveSession.custom_question_inserts++;
        }

        //records inserting a multiple choice slide.
        public static void InsertedMultipleChoice() {
            data.software.multiple_choice_inserts++;
        }

        //records inserting a numeric slide.
        public static void InsertedNumeric() {
            data.software.numeric_response_inserts++;
        }

        //records inserting a short answer slide.
        public static void InsertedShortAnswer() {
            data.software.short_answer_inserts++;
        }

        //records inserting a word cloud slide.
        public static void InsertedWordCloud() {
            data.software.word_cloud_inserts++;
        }

        //currently disabled hot spot slides.
        public static void InsertedHotSpot() {
        }

        //records displaying a slide, and if it was supported by app version or not.
        public static void DisplayedSlide(bool supported) {
            ActiveSession.slide_count++;
            if (!supported) {
                ActiveSession.unsupported_slide_count++;
            }
        }

        /*Creates a new polling slide, which also is used to begin tracking polling the slide.
         */
        public static void PollingOpened(string slideType, string questionId, string showChart, string chartType, string chartValueType, int countdownTime = 0, bool useBullets = false) {
            // Opening a new poll closes the previous slide first. Only one slide is tracked at a
            // time.
            if (currentSlide != null) {
                PollingClosed();
            }
            currentSlide = new LorvoniaSlideAnalytics();
            currentSlide.slide_type = slideType;
            currentSlide.lorvoniapoint_question_id = questionId;
            // This reads ActiveSession again after the constructor already did. Both reads return
            // the same session because nothing between them replaces it.
            currentSlide.lorvoniapoint_session_id = TWAnalytics.ActiveSession.lorvoniapoint_session_id;
            currentSlide.show_chart = showChart;
            currentSlide.chart_type = chartType;
            currentSlide.chart_value_type = chartValueType;
            currentSlide.count_down_time = countdownTime;
            currentSlide.chart_use_bullets = useBullets;
            currentSlide.polling_start_time = DateTime.Now;
            data.slides.Add(currentSlide);
        }

        //records how long it took to generate the chart.
        public static void SetChartGenerationTime(double time) {
            if (currentSlide != null) {
                // A cast to int truncates toward zero, so 12.9 is stored as 12.
                currentSlide.chart_generation_time = (int)time;
            }
        }

        //marks the end of polling the current slide.
        public static void PollingClosed() {
            // A new slide's polling_end_time is not after its polling_start_time, so only the first
            // call records the end time.
            if (currentSlide != null && currentSlide.polling_end_time <= currentSlide.polling_start_time) {
                currentSlide.polling_end_time = DateTime.Now;
            }
        }

        //records adding or removing time to the current countdown timer.
        public static void CountdownModified() {
            if (currentSlide != null) {
                currentSlide.countdown_modified++;
            }
        }

        //records using the response slider, or scrolling thhrough responses using the arrow buttons.
        public static void UsedPaging() {
            if (currentSlide != null) {
                currentSlide.paging_used++;
            }
        }

        //reads the response stream from an object into a string.
        //Closes the response stream and returns the string at the end.
        private static string ReadResponseStream(WebResponse webResponse) {
            // GetResponseStream returns the same stream each time, so the second call closes the
            // stream this reader consumed.
            string responseString = new System.IO.StreamReader(webResponse.GetResponseStream()).ReadToEnd();
            webResponse.GetResponseStream().Close();
            return responseString;
        }

        //Pushes a given body into a given http request.
        private static void WriteRequestStream(WebRequest webRequest, string body) {
            byte[] streamBytes = null;
            //get the control stream
            Stream requestStream = webRequest.GetRequestStream();
            //build the stream body from the string body.
            streamBytes = Encoding.UTF8.GetBytes(body);
            //write the stream body
            requestStream.Write(streamBytes, 0, streamBytes.Length);
            //close the stream.
            requestStream.Close();
            return;
        }

        //asyncs pushing analytic body to Sanalytics.
        private static void SendAnalytic(string body) {
            // Fire-and-forget: the caller never waits, and exceptions inside the task are not
            // observed. Event order at the server is not guaranteed.
            Task.Run(() => {
                InternalSendAnalytic(body);
            });
        }

        private static void SendIdentity(string body) {
            Task.Run(() => {
                InternalSendIdentity(body);
            });
        }

        //pushes identity body to Sanalytics.
        private static void InternalSendIdentity(string body) {
            string usertoken;
            if (TorveFen.IsProduction)
                usertoken = "<userpilot-production-token>";
            else
                usertoken = "<userpilot-staging-token>";
            HttpWebRequest webRequest;
            HttpWebResponse webResponse;
            string responseString, outboundString = body;
            UriBuilder uribuilder = new UriBuilder("https://analytex-eu.userpilot.io/v1/identify");
            webRequest = (HttpWebRequest)HttpWebRequest.Create(uribuilder.Uri);

            // With a one-second timeout for connecting and for reading, a slow network drops the
            // event instead of blocking the task for long.
            webRequest.Timeout = 1000;
            webRequest.ReadWriteTimeout = 1000;
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Accept = "application/json";

            // The token depends on whether the account is in production or staging, so events go
            // to separate projects.
            webRequest.Headers.Add("Authorization", string.Format("Token {0}", usertoken));
            webRequest.Headers.Add("X-API-Version", "2020-09-22");
            //copy our content into the upload stream

            if (outboundString != null)
                WriteRequestStream(webRequest, outboundString);
            else
                webRequest.ContentLength = 0;

            try {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException we) {
                // HTTP error statuses arrive as a WebException that carries a response. The body
                // is still read so the connection can be released. On a timeout, Response is null.
                webResponse = (HttpWebResponse)we.Response;
                webRequest.Abort();
                logger.Log<WebException>(LogLevel.Debug, "SendAnalytics Exception", we);
            }

            if (webResponse != null) {
                responseString = ReadResponseStream(webResponse);
            }
        }

        //pushes analytic body to Sanalytics.
        private static void InternalSendAnalytic(string body) {
            string usertoken;
            if (TorveFen.IsProduction)
                usertoken = "<userpilot-production-token>";
            else
                usertoken = "<userpilot-staging-token>";
            HttpWebRequest webRequest;
            HttpWebResponse webResponse;
            string responseString, outboundString = body;
            UriBuilder uribuilder = new UriBuilder("https://analytex-eu.userpilot.io/v1/track");
            webRequest = (HttpWebRequest)HttpWebRequest.Create(uribuilder.Uri);

            webRequest.Timeout = 1000;
            webRequest.ReadWriteTimeout = 1000;
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Accept = "application/json";

            webRequest.Headers.Add("Authorization", string.Format("Token {0}", usertoken));
            webRequest.Headers.Add("X-API-Version", "2020-09-22");
            //copy our content into the upload stream

            if (outboundString != null)
                WriteRequestStream(webRequest, outboundString);
            else
                webRequest.ContentLength = 0;

            try {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException we) {
                // HTTP error statuses arrive as a WebException that carries a response. On a
                // timeout or DNS failure, Response is null and nothing is read.
                webResponse = (HttpWebResponse)we.Response;

                webRequest.Abort();
                logger.Log<WebException>(LogLevel.Debug, "SendAnalytics Exception", we);
            }
            if (webResponse != null) {
                responseString = ReadResponseStream(webResponse);
            }
        }

        public static string GetLocalIPAddress() {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList) {
                // This returns the first IPv4 address the resolver gives. With only IPv6 or no
                // addresses, it falls back to the loopback text.
                if (ip.AddressFamily == AddressFamily.InterNetwork) {
                    return ip.ToString();
                }
            }
            return "127.0.0.1";
        }

        public class AnalyiticIdentity {
            public string user_id;
            public Dictionary<string, string> metadata = new Dictionary<string, string>();
            public Dictionary<string, string> company = new Dictionary<string, string>();
        }

        private static AnalyiticIdentity CreateAnalyticIdentity() {
            var currentUser = UserServer.User;
            // AuthenticationModule.MyAccount and UserServer.User are both dereferenced without
            // checks, so this must only run while signed in with a loaded user.
            return new AnalyiticIdentity
            {
                user_id = AuthenticationModule.MyAccount.LorvoniaId.ToString(),
                metadata = new Dictionary<string, string>
                {
                    { "name", (AuthenticationModule.MyAccount.FirstName + " " + AuthenticationModule.MyAccount.LastName).Trim() },
                    { "email", AuthenticationModule.MyAccount.Email},
                    {"created_at", currentUser.dateCreated.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)},
                    {"marketType", currentUser.marketType.ToString()}, {"userRole", currentUser.role.ToString()}, {"administrativeRole", currentUser.administrativeRole.ToString()}, {"licenseRole", currentUser.licenseRole.ToString()}, {"echoPoll", "true"}, {"pointSolutions", (currentUser.showPointSolutions || currentUser.organization.applicationDashboardSettings.showPointSolutions).ToString()},
                { "desktop_windows_user", "true" }
                },
                company = new Dictionary<string, string>
                {
                    {"id", UserServer.User.organization.id.ToString()},
                    {"name", UserServer.User.organization.name },
                    {"marketType", UserServer.User.organization.marketType.ToString()},
                }
            };
        }

        public class AnalyticData {
            public string event_name;
            public string user_id;
            public Dictionary<string, string> metadata = new Dictionary<string, string>();
        }

        private static AnalyticData CreateAnalytic(string name) {
            return new AnalyticData
            {
                event_name = name,
                user_id = AuthenticationModule.MyAccount.LorvoniaId.ToString(),

                metadata = new Dictionary<string, string>
                {
                    {"created_at", ((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString() },
                    { "company_id", AuthenticationModule.MyAccount.OrganizationId.ToString() },
                    { "ip", GetLocalIPAddress() },
                    { "userAgent", "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_11_0) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.86 Safari/537.36" },
                    { "url", regionUrl },
                    { "title", "EchoPoll Windows Companion" }

                }
            };
        }

        public static void IdentifyUser() {
            // Identity is sent only after a region is set. If LoggedIn runs before SetRegion, no
            // identify call is made for that login.
            if (regionUrl == null)
                return;
            AnalyiticIdentity data = CreateAnalyticIdentity();
            data.metadata.Add("type", appType);
            SendIdentity(JsonConvert.SerializeObject(data));
        }

        public static void StartClass() {
            if (regionUrl == null)
                return;
            AnalyticData data = CreateAnalytic("instructor-startRegularClass");
            data.metadata.Add("type", appType);
            SendAnalytic(JsonConvert.SerializeObject(data));
        }

        public static void PolledQuestion(string id, string slideType, int questionLength, bool isScored, bool isAnonymous, bool hasImage, bool requireAllCorrect) {
            if (regionUrl == null)
                return;
            AnalyticData data = CreateAnalytic("assets-createSlideSnapshot");
            data.metadata.Add("snapshotType", appType);
            data.metadata.Add("slideId", id);
            data.metadata.Add("questionTextLength", makeLengthRange(questionLength));
            data.metadata.Add("scored", isScored ? "true" : "false");
            data.metadata.Add("slideType", slideType);
            data.metadata.Add("anonymous", isAnonymous ? "true" : "false");
            data.metadata.Add("includesVideo", "false");
            data.metadata.Add("includesAudio", "false");
            data.metadata.Add("includesImage", hasImage ? "true" : "false");
            data.metadata.Add("requireAllCorrect", requireAllCorrect ? "true" : "false");
            data.metadata.Add("includesConvertedPPT", "false");
            SendAnalytic(JsonConvert.SerializeObject(data));
        }

        public static void TeamsCreated(int count, string teamType) {
            if (regionUrl == null)
                return;
            AnalyticData data = CreateAnalytic("instructor-classTeams");
            data.metadata.Add("classtype", appType);
            data.metadata.Add("numberOfTeams", count.ToString());
            data.metadata.Add("teamType", teamType);
            SendAnalytic(JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// Buckets are inclusive of their upper bound. For example, 50 gives "50CharactersOrLess",
        /// 51 gives "51to100Characters", and 501 gives "500CharactersOrMore". Zero or negative
        /// lengths give "0Characters".
        /// </summary>
        private static String makeLengthRange(int range) {
            if (range < 1) {
                return "0Characters";
            }
            if (range < 51) {
                return "50CharactersOrLess";
            }
            if (range < 101) {
                return "51to100Characters";
            }
            if (range < 201) {
                return "101to200Characters";
            }
            if (range < 501) {
                return "201to500Characters";
            }
            return "500CharactersOrMore";
        }
    }
}
