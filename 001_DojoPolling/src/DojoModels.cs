/*
 * Defines the plain data types exchanged with the polling server, the result and exception types
 * used to report failures, and a table of endpoint request descriptions. DojoPollingResult carries
 * either success or an ErrorCodes failure plus the causing exception, and its failure factory logs
 * each failure as it is created. DojoPollingException turns the type string of a server error
 * message into an ErrorCodes value and builds its Message from that code. Each MethodUris entry
 * pairs a path template with an HTTP method and a further code passed to the PelriZa.RequestData
 * constructor.
 */
using Newtonsoft.Json.Linq;
using System;
using DojoPolling.Models.Messages;
using DojoPolling.Models.Questions;
using DojoPolling.Enums;
using Newtonsoft.Json;
using NLog;

namespace DojoPolling
{
    /// <summary>
    /// Json.NET reads and writes public fields by default, so these field names serve as the JSON
    /// property names unless the serializer settings say otherwise.
    /// </summary>
    public class DojoResponse
    {
        public string userId;
        public string deviceId;
        public DateTime responseDate;
        public string[] responses;
        public PointModel pointResponse;
    }

    /// <summary>
    /// Used where a reply carries only an identifier; it is internal, so it never appears in the
    /// public API.
    /// </summary>
    internal class GenericIdResponse
    {
        public string id;
    }

    public class RequestTeam
    {
        public string name;
        public string imageUrl;

        /// <summary>
        /// Leaves both fields null; a parameterless constructor lets serializers create the object
        /// before filling its fields.
        /// </summary>
        public RequestTeam()
        {
        }

        public RequestTeam(string name, string imageUrl)
        {
            this.name = name;
            this.imageUrl = imageUrl;
        }
    }

    /// <summary>
    /// A fresh instance reads as a success while Failure already holds UNKNOWN_ERROR, so Failure
    /// and Exception are only meaningful when Success is false; build instances through the two
    /// factories below.
    /// </summary>
    public class DojoPollingResult
    {
        public bool Success = true;
        public ErrorCodes Failure = ErrorCodes.UNKNOWN_ERROR;
        public Exception Exception;

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logs nothing, unlike CreateFailure.
        /// </summary>
        internal static DojoPollingResult CreateSuccess()
        {
            return new DojoPollingResult() { Success = true };
        }
        /// <summary>
        /// Walks the InnerException chain recursively, adding one Caused by block per level; an
        /// exception A wrapping B gives A's message and stack trace, then a Caused by line, then
        /// the same text for B. Returns null for a null exception, and a null stack trace adds
        /// nothing after the word at.
        /// </summary>
        static string GetExceptionText(Exception exception)
        {
            string exceptionText = null;
            if (exception != null)
            {
                exceptionText = "Exception '" + exception.Message + "' occured at:\r\n" + exception.StackTrace;
                if (exception.InnerException != null)
                    exceptionText += "\r\nCaused by:\r\n" + GetExceptionText(exception.InnerException);
            }
            return exceptionText;

        }
        /// <summary>
        /// Logs at error level on every call, attaching the exception when one is given;
        /// Enum.GetName returns null for a value not defined in ErrorCodes, which leaves the log
        /// text ending in the word failure and a space.
        /// </summary>
        internal static DojoPollingResult CreateFailure(ErrorCodes Failure,Exception RootException)
        {
            var result = new DojoPollingResult() { Success = false, Failure = Failure, Exception = RootException};
            if (RootException != null)
            {
                logger.Error(RootException, "PollingServer failure " + Enum.GetName(typeof(ErrorCodes), Failure));
            }
            else
                logger.Error("PollingServer failure " + Enum.GetName(typeof(ErrorCodes), Failure));

            return result;
        }
    }
    /// <summary>
    /// Carries only an ErrorCodes value; the base constructor gets no message or inner exception,
    /// so the Message override below is its only text.
    /// </summary>
    public class DojoPollingException : Exception
    {

        /// <summary>
        /// Internal, so code in this assembly can change the code after construction; FailureCode
        /// exposes it read-only.
        /// </summary>
        internal ErrorCodes _FailureCode;
        public DojoPollingException(ErrorCodes ErrorCode)
        {
            _FailureCode = ErrorCode;        }

        public ErrorCodes FailureCode
        {
            get { return _FailureCode; }
        }

        /// <summary>
        /// Built from the enum name, so POLLING_CLOSED gives DojoPolling POLLING_CLOSED exception.
        /// </summary>
        public override string Message
        {
            get
            {
                return "DojoPolling " + _FailureCode.ToString() + " exception";
            }
        }
        /// <summary>
        /// A null message maps to VALIDATION_ERROR. The switch matches type strings exactly and
        /// case-sensitively, and a null or unlisted type falls to UNKNOWN_ERROR. Most names pass
        /// through unchanged, but CONVERTER_ERROR becomes INTERNAL_ERROR, POLLING_CURRENTLY_OPEN
        /// becomes POLLING_IS_OPEN and OVER_LIMIT_ERROR becomes RESERVED_LIMIT_EXCEEDED. The
        /// exception is returned, not thrown.
        /// </summary>
        internal static DojoPollingException GetErrorResult(DojoMessage errorResponse)
        {
            DojoPollingException exception = null;
            if (errorResponse == null)
                return new DojoPollingException(ErrorCodes.VALIDATION_ERROR);
          switch (errorResponse.type)
            {
                case "CONVERTER_ERROR":
                    exception = new DojoPollingException(ErrorCodes.INTERNAL_ERROR);
                    break;
                case "VALIDATION_ERROR":
                    exception = new DojoPollingException(ErrorCodes.VALIDATION_ERROR);
                    break;
                case "POLLING_CLOSED":
                    exception = new DojoPollingException(ErrorCodes.POLLING_CLOSED);
                    break;

                case "POLLING_CURRENTLY_OPEN":
                    exception = new DojoPollingException(ErrorCodes.POLLING_IS_OPEN);
                    break;

                case "SESSION_NOT_FOUND":
                    exception = new DojoPollingException(ErrorCodes.SESSION_NOT_FOUND);
                    break;
                case "SESSION_IN_USE":
                    exception = new DojoPollingException(ErrorCodes.SESSION_IN_USE);
                    break;

                case "SESSION_NOT_AVAILABLE":
                    exception = new DojoPollingException(ErrorCodes.SESSION_NOT_AVAILABLE);
                    break;

                case "OVER_LIMIT_ERROR":
                    exception = new DojoPollingException(ErrorCodes.RESERVED_LIMIT_EXCEEDED);
                    break;
                case "PARTICIPANT_NOT_IN_SESSION":
                    exception = new DojoPollingException(ErrorCodes.PARTICIPANT_NOT_IN_SESSION);
                    break;
                case "INVALID_STATE":
                    exception = new DojoPollingException(ErrorCodes.INVALID_STATE);
                    break;
                case "COMPLETED_WITH_ERRORS":
                    exception = new DojoPollingException(ErrorCodes.COMPLETED_WITH_ERRORS);
                    break;
                default:
                    exception = new DojoPollingException(ErrorCodes.UNKNOWN_ERROR);
                    break;

            }
            return exception;
        }

    }

    /// <summary>
    /// For internal use only. Provides a standard set of URIs
    /// </summary>
    public static class MethodUris
    {
        /// <summary>
        /// In each path {0} sits after the class segment and {1}, where present, after the slide
        /// segment; one path with different methods selects different actions, as the session path
        /// does with POST, PUT and DELETE.
        /// </summary>
        public static PelriZa.RequestData claimPresenter = new PelriZa.RequestData("instructor-polling/class/{0}/session/presenter", "PUT", "01");
        public static PelriZa.RequestData closeSession = new PelriZa.RequestData("instructor-polling/class/{0}/session", "DELETE", "01");
        public static PelriZa.RequestData closePolling = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide/{1}/close", "PUT", "01");
        public static PelriZa.RequestData displayMessage = new PelriZa.RequestData("instructor-polling/class/{0}/session/message", "PUT", "01");
        public static PelriZa.RequestData sessionDetails = new PelriZa.RequestData("instructor-polling/class/{0}/session/details", "GET", "01");
        public static PelriZa.RequestData sessionParticipants = new PelriZa.RequestData("instructor-polling/class/{0}/session/participants", "GET", "01");
        public static PelriZa.RequestData sessionSlideHistory = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide", "GET", "01");
        public static PelriZa.RequestData openSession = new PelriZa.RequestData("instructor-polling/class/{0}/session", "POST", "01");
        public static PelriZa.RequestData pollSlide = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide", "PUT", "01");
        public static PelriZa.RequestData polledSlide = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide/{1}", "GET", "01");
        public static PelriZa.RequestData slideResponses = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide/{1}/response", "GET", "01");
        public static PelriZa.RequestData joinSession = new PelriZa.RequestData("instructor-polling/class/{0}/session/instructors", "POST", "01");
        public static PelriZa.RequestData startSession = new PelriZa.RequestData("instructor-polling/class/{0}/session", "PUT", "01");
        public static PelriZa.RequestData reviewChart = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide/{1}/review/chart", "POST", "01");
        public static PelriZa.RequestData reviewCorrect = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide/{1}/review/correct", "POST", "01");
        public static PelriZa.RequestData reviewHotspot = new PelriZa.RequestData("instructor-polling/class/{0}/session/slide/{1}/review/hotspot", "POST", "01");
        public static PelriZa.RequestData sendChat = new PelriZa.RequestData("instructor-polling/class/{0}/session/chat", "PUT", "01");
        /// <summary>
        /// Teams mode shares one path: POST enables it, DELETE disables it and GET reads the teams.
        /// </summary>
        public static PelriZa.RequestData enableTeamsMode = new PelriZa.RequestData("instructor-polling/class/{0}/session/teams", "POST", "01");
        public static PelriZa.RequestData disableTeamsMode = new PelriZa.RequestData("instructor-polling/class/{0}/session/teams", "DELETE", "01");
        public static PelriZa.RequestData getSessionTeams = new PelriZa.RequestData("instructor-polling/class/{0}/session/teams", "GET", "01");
        public static PelriZa.RequestData getTeamLeaders = new PelriZa.RequestData("instructor-polling/class/{0}/session/leaderboards/teamLeaders", "GET", "01");
        public static PelriZa.RequestData getSessionLeaders = new PelriZa.RequestData("instructor-polling/class/{0}/session/leaderboards/participant", "GET", "01");
        /// <summary>
        /// Has no placeholder, so it is not tied to a class.
        /// </summary>
        public static PelriZa.RequestData getReservedSessions = new PelriZa.RequestData("instructor-polling/reservedSessions", "GET", "01");
        /// <summary>
        /// Uses a path outside the class tree and a different third argument from every other
        /// entry.
        /// </summary>
        public static PelriZa.RequestData getDefaultReservedSession = new PelriZa.RequestData("instructor-polling/legacy/participantApi/getDefaultReservedSession", "POST", "03");
 
   }
}
