/*
 * Defines the analytics records that TWAnalytics fills and serializes: a top-level model plus one
 * class each for software, polling-session and polled-slide records. BuildData turns the model
 * into named entries keyed like the TABLE_NAME constants. Several field initializers read
 * TWAnalytics static state when an object is created, so construction order matters:
 * TWAnalytics.Initialize creates the SoftwareAnalytics record after storing the version strings it
 * reads.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using LorvoniaAnalytics.Models;
using PelriZa.Analytics.Models;

namespace LorvoniaAnalytics {
    internal class TPWAnalyticsModel : AnalyticsModel {
        public SoftwareAnalytics software;

        /// <summary>
        /// Entries come out in a fixed order: software, sign-ins, sessions, slides. The software
        /// entry is always present and empty lists are left out, so one session and no logins or
        /// slides yields two entries.
        /// </summary>
        public override System.Collections.Generic.List<AnalyticsModel.AnalyticData> BuildData {
            get {
                System.Collections.Generic.List<AnalyticsModel.AnalyticData> data = new System.Collections.Generic.List<AnalyticsModel.AnalyticData>();
                data.Add(new AnalyticsModel.AnalyticData("software", software));
                if (logins.Count > 0)
                    data.Add(new AnalyticsModel.AnalyticData("user_sign_in", logins));
                if (sessions.Count > 0)
                    data.Add(new AnalyticsModel.AnalyticData("web_addin_polling_session", sessions));
                if (slides.Count > 0)
                    data.Add(new AnalyticsModel.AnalyticData("polled_slide", slides));
                return data;
            }
        }

        public System.Collections.Generic.List<SessionAnalytics> sessions = new System.Collections.Generic.List<SessionAnalytics>();
        public System.Collections.Generic.List<LorvoniaSlideAnalytics> slides = new System.Collections.Generic.List<LorvoniaSlideAnalytics>();
    }
}

namespace LorvoniaAnalytics.Models {
    internal class SessionAnalytics {
        public const string TABLE_NAME = "web_addin_polling_session";
        public string polling_session_id;
        /// <summary>
        /// A fresh GUID per session; polled-slide records copy it to link themselves to their
        /// session.
        /// </summary>
        public string lorvoniapoint_session_id = Guid.NewGuid().ToString();
        public string user_id;
        public string course_id;
        public DateTime start_time = DateTime.Now;
        /// <summary>
        /// Equal to start_time until EndSession overwrites it.
        /// </summary>
        public DateTime end_time = DateTime.Now;
        /// <summary>
        /// SoftwareId dereferences data.software, so a session can only be created after Initialize
        /// has set it.
        /// </summary>
        public string software_id = TWAnalytics.SoftwareId;
        public int slide_count;
        public int custom_question_inserts;
        public int repoll_clicks;
        public int results_slides_shown;
        public bool showbar_minimized;
        public int unsupported_slide_count;
    }

    internal class SoftwareAnalytics {
        public const string TABLE_NAME = "software";
        public string software_id = Guid.NewGuid().ToString();
        public string software_version = TWAnalytics.appVersion;
        public string platform = "WINDOWS";
        public string os_version;
        public string system_id = "";
        public string powerpoint_version = TWAnalytics.powerPointVersion;
        public int presentations_opened;
        public int presentations_created;
        public int multiple_choice_inserts;
        public int short_answer_inserts;
        public int word_cloud_inserts;
        public int numeric_response_inserts;
        public int lorvoniapoint_presentations_opened;

        public DateTime start_time = DateTime.Now;
        public DateTime end_time = DateTime.Now;
        public string language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        /// A version or OS lookup that throws is replaced by the placeholder and logged, so
        /// construction still completes.
        /// </summary>
        public SoftwareAnalytics() {
            try {
                this.software_version = TWAnalytics.appVersion;
            }
            catch (Exception exception) {
                this.software_version = "0.1.1.1";
                TWAnalytics.logger.Error(exception, "Unable to obtain software version.");
            }
            try {
                this.os_version = Environment.OSVersion.Version.ToString();
            }
            catch (Exception exception) {
                this.os_version = "0.1.1.1";
                TWAnalytics.logger.Error(exception, "Unable to obtain OS version.");
            }
        }
    }

    /* Analytics tracking object for a LorvoniaPoint polled slide.
     * Should be created when polling for the slide begins.
     * ended when polling is ended, or analytics are pushed.
     */

    internal class LorvoniaSlideAnalytics {
        public const string TABLE_NAME = "polled_slide";
        public string lorvoniapoint_question_id;
        /// <summary>
        /// Reading ActiveSession starts a simulated session if none is active, so creating a slide
        /// record can add a session to the model.
        /// </summary>
        public string lorvoniapoint_session_id = TWAnalytics.ActiveSession.lorvoniapoint_session_id;
        public string slide_type;
        public DateTime polling_start_time = DateTime.Now;
        public DateTime polling_end_time;
        public string chart_type;
        public int chart_generation_time;
        /// <summary>
        /// Starts at -1; each CountdownModified call adds one, so two calls leave 1.
        /// </summary>
        public int countdown_modified = -1;
        public int count_down_time;
        public int paging_used = -1;
        public string show_chart;
        public string chart_value_type;
        public bool chart_use_bullets;

        public LorvoniaSlideAnalytics() {
            // Leaving the end equal to the start marks the slide as still open; PollingClosed
            // checks for this, so only its first call records an end time.
            polling_end_time = polling_start_time;
        }
    }
}
