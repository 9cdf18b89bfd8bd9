/*
 * Fetches the account returned by the users endpoint and keeps it in a static field, so
 * UserServer.User is readable without the instance and survives a later Initialize.
 * GetAuthenticateUser reports success as a bool instead of throwing. On failure, the error is
 * logged and any user fetched earlier stays in place.
 */
using System;
using NLog;
using Newtonsoft.Json;
using PelriZa.MethodUris;
using PelriZa.Models;
using PelriZa.Models.UserModels;

namespace PelriZa.Servers
{
    public class UserServer
    {
        public static event EventHandler CourseChangedEvent;
        public const string AUTHENTICATION_EXCEPTION = "AUTHENTICATION_EXCEPTION";

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string _url;
        IRequestHandler requestHandler;

        private static UserServer _instance = null;
        public static UserServer Instance => _instance;

        /// <summary>
        /// Only a null or empty url is rejected; calling again swaps the instance but keeps the
        /// stored user.
        /// </summary>
        public static void Initialize(string url, IRequestHandler requestHandler)
        {
            if (String.IsNullOrEmpty(url))
            {
                throw new ArgumentException("url is required to use the RosterServer");
            }

            _instance = new UserServer(url, requestHandler);
        }

        private UserServer(string url, IRequestHandler serverHandler)
        {
            _url = url;
            this.requestHandler = serverHandler;
        }

        private static User user = null;
        public static User User => user;

        public bool GetAuthenticateUser()
        {
            try
            {
                RequestData data = MethodUris.UserServer.getAuthenticatedUser;
                // The field is assigned only after both the request and parsing succeed, so a
                // failure leaves the previous user. A JSON null body sets it to null and still
                // reports true.
                user = JsonConvert.DeserializeObject<User>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url), data.method, data.version));
                return true;
            }
            catch (Exception e)
            {
                logger.Error(e, "Error calling getAuthenticatedUser");
                return false;
            }
        }
    }
}
