/*
 * Client for courses and classes, shared as one instance created by Initialize. It keeps the
 * downloaded course list in memory. DownloadCourses replaces that list, sorts it with favorites
 * first and raises the static CourseChangedEvent. Both create methods call it right after their
 * POST returns, so the cache includes the new item. Class lists are fetched on demand and not
 * cached. Failures inside the request methods are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using NLog;
using Newtonsoft.Json;
using PelriZa.MethodUris;
using PelriZa.Models;

namespace PelriZa.Servers
{
    public class RosterServer
    {
        public const string AUTHENTICATION_EXCEPTION = "AUTHENTICATION_EXCEPTION";

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string _url;
        IRequestHandler requestHandler;

        private static RosterServer _instance = null;
        public static RosterServer Instance => _instance;

        /// <summary>
        /// Static, so handlers stay attached across a later Initialize; it is raised with a null
        /// sender and null args.
        /// </summary>
        public static event EventHandler CourseChangedEvent;

        internal List<GetCourseListResponse.CourseInfoModel> courses = new List<GetCourseListResponse.CourseInfoModel>();
        /// <summary>
        /// Returns the live cached list, not a copy. Each download replaces it, so anyone holding
        /// an old reference does not see later downloads.
        /// </summary>
        public List<GetCourseListResponse.CourseInfoModel> Courses { get => courses; }

        public static void Initialize(string url, IRequestHandler requestHandler)
        {
            if (String.IsNullOrEmpty(url))
            {
                throw new ArgumentException("url is required to use the RosterServer");
            }

            _instance = new RosterServer(url, requestHandler);
        }

        private RosterServer(string url, IRequestHandler serverHandler)
        {
            _url = url;
            this.requestHandler = serverHandler;
        }

        public string CreateManualCourse(string name)
        {
            string courseId = null;
            var body = new CreateCourseRequest();
            body.name = name;
            try
            {
                var bodyStr = JsonConvert.SerializeObject(body);
                RequestData data = MethodUris.RosterServer.createManualCourse;
                // Only the id is read from the reply. The refresh below runs inside the same try,
                // so if it fails the caller gets the exception and no id, even though the create
                // request went through.
                courseId = JsonConvert.DeserializeObject<GenericResponseWithId>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url), data.method, data.version, bodyStr)).id;
                DownloadCourses();
            }
            catch (Exception e)
            {
                logger.Error(e, "Error Creating new manual course");
                throw e;
            }
            return courseId;
        }

        public List<GetCourseListResponse.CourseInfoModel> DownloadCourses()
        {
            GetCourseListResponse roster = null;
            List<GetCourseListResponse.CourseInfoModel> result = null;
            try
            {
                RequestData data = MethodUris.RosterServer.getCourses;
                roster = JsonConvert.DeserializeObject<GetCourseListResponse>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url), data.method, data.version));

                // The first page is parsed above; FetchRemainingData is then handed the handler
                // and the same uri, verb and version.
                roster.FetchRemainingData(requestHandler, JalraTix.ConstructUri(_url, data.url), data.method, data.version);

                // result and the cache are the same list object, so the sort also orders what the
                // caller gets back. Example: courses Bio (favorite) and Art come back as Bio, then
                // Art.
                result = roster.courses;
                courses = roster.courses;
                courses.Sort();
                // Raised only after a successful download and sort.
                CourseChangedEvent?.Invoke(null, null);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error Downloading Participant Lists");
                throw e;
            }
            return result;
        }
        public string CreateClass(string courseId, CreateClassRequest newClass)
        {
            string classId = null;
            try
            {
                RequestData data = MethodUris.RosterServer.createClass;

                // convert given models into some format for what to post
                string createClassRequest = JsonConvert.SerializeObject(newClass);

                // courseId fills the {0} slot of the class path. The returned class id is read
                // before the course refresh, and a refresh failure still loses that id to the
                // thrown exception.
                classId = JsonConvert.DeserializeObject<GenericResponseWithId>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url, courseId), data.method, data.version, createClassRequest)).id;
                DownloadCourses();
            }
            catch (Exception e)
            {
                logger.Error(e, "Error Creating new manual course");
                throw e;
            }
            return classId;
        }

        public List<ClassInfoModel> GetActiveClasses(string courseId)
        {
            GetClassListResponse roster = null;
            List<ClassInfoModel> result = null;
            try
            {
                RequestData data = MethodUris.RosterServer.getClasses;
                ApiParams pars = new ApiParams();
                // Only classes whose state is IN_PROGRESS are requested, on every page.
                pars.AddFilter("state", "IN_PROGRESS");
                // The body argument is null for this GET, and the filter travels in the params
                // argument.
                roster = JsonConvert.DeserializeObject<GetClassListResponse>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url, courseId), data.method, data.version, null, pars));

                // The same params object goes to the later page fetches. Unlike DownloadCourses,
                // the result is returned without sorting or caching.
                roster.FetchRemainingDataWithParams(requestHandler, JalraTix.ConstructUri(_url, data.url, courseId), data.method, data.version, pars);

                result = roster.classes;
            }
            catch (Exception e)
            {
                logger.Error(e, "Error Downloading Participant Lists");
                throw e;
            }
            return result;
        }

        /// <summary>
        /// Used by the class models for the first name, last name and email prompts: 0 hides a
        /// prompt, 1 makes it optional and 2 makes it required.
        /// </summary>
        public enum JoinFieldEnum
        {
            HIDDEN = 0,
            OPTIONAL = 1,
            REQUIRED = 2
        }
    }
}
