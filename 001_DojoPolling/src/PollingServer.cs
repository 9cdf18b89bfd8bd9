/*
 * Runs the instructor's side of a live polling session through one static instance. REST calls go
 * out as JSON through the injected request handler, and pushed messages arrive over the websocket
 * that atmosphere opens. Initialize must come first. Authenticate then supplies the socket's
 * cookies, and StartSession opens or joins the class's session, records its join code, state and
 * polled question, and connects. Incoming text is cut into length-prefixed frames, bundles are
 * acknowledged and deduplicated, and each message becomes one event, posted to the synchronization
 * context when one is set. When the socket drops mid-session, one background loop rejoins and asks
 * ConnectionLost whether to keep trying once its attempts run out.
 */
using DojoPolling.Enums;
using DojoPolling.Models;
using DojoPolling.Models.Messages;
using DojoPolling.Models.Questions;
using DojoPolling.Models.Requests;
using DojoPolling.Models.Responses;
using DojoPolling.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PelriZa;
using PelriZa.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace DojoPolling
{
    /// <summary>
    /// Instructor side of a live polling session: the REST calls of MethodUris through the request
    /// handler, and the Atmosphere websocket whose messages are raised as events on the UI context.
    /// </summary>
    public class PollingServer
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each reconnect round makes up to 3 attempts, each after a 1000 ms sleep, so a round that
        /// fails waits at least 3 seconds before ConnectionLost is asked.
        /// </summary>
        const int RECONNECT_ATTEMPTS = 3;
        const int RECONNECT_DELAY = 1000;

        /// <summary>
        /// Initialize replaces this, and Terminate clears it only while it still points at the
        /// terminating object.
        /// </summary>
        static PollingServer _instance = null;
        /// <summary>
        /// Static and shared by every instance; Raise reads it afresh each time, so a change
        /// affects only events raised after it.
        /// </summary>
        static SynchronizationContext _syncContext = null;

        readonly string _url;
        readonly IRequestHandler requestHandler;
        readonly Atmosphere atmosphere = new Atmosphere();
        /// <summary>
        /// Used when reading REST replies and websocket messages, and also added to writeSettings
        /// for request bodies.
        /// </summary>
        internal readonly IsoDateTimeConverter jsonDateConverter = new IsoDateTimeConverter();
        readonly DojoMessageJSONConverter messageConverter = new DojoMessageJSONConverter();
        readonly QuestionJSONConverter questionConverter = new QuestionJSONConverter();
        /// <summary>
        /// Request bodies leave out null fields and write enums by name, through the converters
        /// added in the constructor.
        /// </summary>
        readonly JsonSerializerSettings writeSettings;
        /// <summary>
        /// Used only when the websocket connects; REST calls don't read it.
        /// </summary>
        List<Cookie> cookies = new List<Cookie>();
        /// <summary>
        /// Set from the openSession or joinSession reply, and reused by each reconnect attempt.
        /// </summary>
        string webSocketUrl;
        /// <summary>
        /// Text of a "len|message" frame whose end has not arrived yet.
        /// </summary>
        readonly StringBuilder pending = new StringBuilder();
        /// <summary>
        /// Bundles already handled; the server resends a bundle whose ACK it missed.
        /// </summary>
        readonly HashSet<string> handledBundles = new HashSet<string>();
        /// <summary>
        /// A 0/1 flag that Atmosphere_LostConnection sets with Interlocked.Exchange so only one
        /// Reconnect runs at a time; Reconnect's finally puts it back to 0.
        /// </summary>
        int reconnecting = 0;

        #region Event Handlers
        public delegate void ResponseReceivedEventHandler(string userId, string deviceId, string[] response, DateTime timeStamp);
        public delegate void PointResponseReceivedEventHandler(string userId, string deviceId, PointModel response, DateTime timeStamp);
        public delegate void ClearResponseReceivedEventHandler(string userId, string deviceId, DateTime timeStamp);
        public delegate void ChatReceivedEventHandler(SessionChatMessage chatMessage);
        public delegate void ParticipantEventReceivedEventHandler(ParticipantMessage newEvent);
        public delegate void ParticipantConnectedEventHandler(ParticipantConnectedMessage message);
        public delegate void TeamsEventReceivedEventHandler(SessionTeamsEnabledMessage newEvent);
        /// <summary>
        /// Reconnect keeps trying while a handler sets userRetry to true; with no handler it stays
        /// false and the session ends.
        /// </summary>
        public delegate void ConnectionLostEventHandler(string reason, out bool userRetry);
        public delegate void ConnectionEventHandler();
        public delegate void SessionEndedEventHandler(string reason);

        /// <summary>
        /// Raised for a response without a point response; the array is null when the message
        /// carried no response list.
        /// </summary>
        public event ResponseReceivedEventHandler ResponseReceived;
        public event PointResponseReceivedEventHandler PointResponseReceived;
        public event ClearResponseReceivedEventHandler ClearResponseReceived;
        public event ChatReceivedEventHandler ChatReceived;
        public event ParticipantEventReceivedEventHandler ParticipantEventReceived;
        public event ParticipantConnectedEventHandler ParticipantConnected;
        public event TeamsEventReceivedEventHandler TeamsEventReceived;
        /// <summary>
        /// The automatic reconnect failed; the handler answers whether to try again.
        /// </summary>
        public event ConnectionLostEventHandler ConnectionLost;
        /// <summary>
        /// Raised once at the start of each reconnect run, before the first attempt's delay.
        /// </summary>
        public event ConnectionEventHandler ConnectionInterrupted;
        /// <summary>
        /// Raised together with Reconnected, in that order, after a reconnect succeeds.
        /// </summary>
        public event ConnectionEventHandler ConnectionReestablished;
        public event ConnectionEventHandler Reconnected;
        /// <summary>
        /// The reason is the server's error message when the session was not found, and null when
        /// ConnectionLost did not ask to retry.
        /// </summary>
        public event SessionEndedEventHandler SessionEndedUnexpectedly;
        #endregion

        public static PollingServer Instance
        {
            get { return _instance; }
        }

        public static bool IsServerConnected
        {
            // False when Initialize has not run or the instance was terminated.
            get { return _instance != null && _instance.ConnectedToSession; }
        }

        /// <summary>
        /// Events are posted to this context; without one they are raised on the socket's thread.
        /// </summary>
        public static void SetSynchronizationContext(SynchronizationContext context)
        {
            _syncContext = context;
        }

        /// <summary>
        /// Creates the instance for the polling server at url; a previous instance is terminated.
        /// </summary>
        public static void Initialize(string url, IRequestHandler requestHandler)
        {
            // Terminating the old instance sets its ConnectedToSession to false, so any reconnect
            // loop it runs stops at its next check.
            _instance?.Terminate();
            _instance = new PollingServer(url, requestHandler);
        }

        private PollingServer(string url, IRequestHandler requestHandler)
        {
            _url = url;
            this.requestHandler = requestHandler;
            writeSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            writeSettings.Converters.Add(new StringEnumConverter());
            writeSettings.Converters.Add(jsonDateConverter);
            // The transport's handlers are wired once per instance; a parsing error is only logged
            // and raises no event.
            atmosphere.ReceivedMessage += Atmosphere_ReceivedMessage;
            atmosphere.LostConnection += Atmosphere_LostConnection;
            atmosphere.ParsingError += (message, data) => logger.Error("Failed to handle polling message: " + message + "\n" + data);
        }

        #region Properties
        public bool ConnectedToSession { get; private set; }
        public bool IsWebSocketConnected
        {
            get { return atmosphere.IsConnected; }
        }
        public string JoinCode { get; private set; }
        public string DefaultJoinCode { get; private set; }
        public IEnumerable<string> ReservedJoinCodes { get; private set; }
        public string CourseId { get; private set; }
        public string ClassId { get; private set; }
        public string ClassName { get; private set; }
        public string CurrentQuestionId { get; private set; }
        public SessionState CurrentState { get; private set; }
        #endregion

        #region Session
        /// <summary>
        /// Keeps the sign-in cookies for the websocket; REST calls carry the request handler's own.
        /// </summary>
        public void Authenticate(List<Cookie> cookies)
        {
            // A null list becomes empty, so Connect is always handed a list.
            this.cookies = cookies ?? new List<Cookie>();
        }

        /// <summary>
        /// Opens and starts the class's session, or joins it and claims presenting when it is
        /// already open, then connects the websocket.
        /// </summary>
        public JoinResult StartSession(string courseId, ClassInfoModel classInfo)
        {
            // Stored before any request because every call builds its URI from ClassId; they stay
            // set even when starting fails.
            CourseId = courseId;
            ClassId = classInfo.id;
            ClassName = classInfo.name;
            try
            {
                try
                {
                    // If either openSession or startSession fails with SESSION_IN_USE, the class's
                    // session is already open, so it is joined instead; other WebExceptions and
                    // all other exceptions fall through to the outer catch.
                    webSocketUrl = Request<OpenSessionResponse>(MethodUris.openSession, null, ClassId).webSocketUrl;
                    Request(MethodUris.startSession, new StartSessionRequest(), ClassId);
                }
                catch (WebException ex) when (GetError(ex).FailureCode == ErrorCodes.SESSION_IN_USE)
                {
                    JoinSession();
                }
                // Read after opening or joining, so the join code, state and last polled question
                // come from the server rather than from local guesses.
                SessionDetails details = GetSessionDetails();
                JoinCode = details.joinCode;
                CurrentState = details.state;
                CurrentQuestionId = details.lastPolledQuestionId;
                // Clearing under the lock the receive path uses keeps a half frame or bundle ids
                // from an earlier session out of the new socket's handling.
                lock (pending)
                {
                    pending.Clear();
                    handledBundles.Clear();
                }
                // When the socket fails to open, ConnectedToSession stays false, so a
                // lost-connection callback starts no reconnect.
                if (!atmosphere.Connect(new Uri(webSocketUrl), cookies))
                    return JoinResult.FAILURE;
                ConnectedToSession = true;
                return JoinResult.SUCCESS;
            }
            catch (Exception ex)
            {
                // Any failure, REST or socket setup, is mapped through Failure; SESSION_NOT_FOUND
                // and SESSION_NOT_AVAILABLE become SESSION_NOT_FOUND, and every other code becomes
                // FAILURE.
                ErrorCodes code = Failure(ex).Failure;
                return (code == ErrorCodes.SESSION_NOT_FOUND || code == ErrorCodes.SESSION_NOT_AVAILABLE) ? JoinResult.SESSION_NOT_FOUND : JoinResult.FAILURE;
            }
        }

        /// <summary>
        /// Joins the open session as instructor and takes over presenting.
        /// </summary>
        void JoinSession()
        {
            // Errors propagate to the caller, StartSession or a reconnect attempt; presenting is
            // claimed only when the join reply says this instructor is not already presenter.
            JoinSessionResponse join = Request<JoinSessionResponse>(MethodUris.joinSession, null, ClassId);
            webSocketUrl = join.webSocketUrl;
            if (!join.isPresenter)
                Request(MethodUris.claimPresenter, null, ClassId);
        }

        /// <summary>
        /// Shows message to the participants when given, then closes the session. A failed close
        /// leaves the session connected.
        /// </summary>
        public DojoPollingResult EndSession(string message = null)
        {
            try
            {
                // When the message request fails, the close is not attempted and that failure is
                // returned with the session untouched.
                if (message != null)
                    Request(MethodUris.displayMessage, new GenericMessageRequest() { message = message }, ClassId);
                Request(MethodUris.closeSession, null, ClassId);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
            // Local state is reset only after the server accepted the close.
            EndLocally();
            return DojoPollingResult.CreateSuccess();
        }

        void EndLocally()
        {
            // Clearing the flag before Disconnect means a lost-connection callback starts no
            // reconnect, and a running Reconnect loop leaves at its next check.
            ConnectedToSession = false;
            CurrentState = SessionState.CLOSED;
            CurrentQuestionId = null;
            atmosphere.Disconnect();
        }

        /// <summary>
        /// Drops the websocket without closing the session on the server, for shutdown.
        /// </summary>
        public void Terminate()
        {
            // Unlike EndLocally, this keeps CurrentState and CurrentQuestionId as they were.
            ConnectedToSession = false;
            atmosphere.Disconnect();
            // A replaced instance terminating late must not clear the newer one from the static
            // slot.
            if (_instance == this)
                _instance = null;
        }

        /// <summary>
        /// Breaks the websocket as a failing network would; the usual reconnect follows.
        /// </summary>
        public void Abort()
        {
            // ConnectedToSession stays true here, unlike Terminate, so Atmosphere_LostConnection
            // can still start a reconnect.
            atmosphere.Abort();
        }

        public DojoPollingResult GetReservedSessions()
        {
            try
            {
                // Two requests in sequence: if the second fails, ReservedJoinCodes is already
                // updated while DefaultJoinCode keeps its old value.
                ReservedJoinCodes = Request<GetReservedSessionsResponse>(MethodUris.getReservedSessions, null).reservedSessions;
                DefaultJoinCode = Request<GenericIdResponse>(MethodUris.getDefaultReservedSession, null).id;
                return DojoPollingResult.CreateSuccess();
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        public SessionDetails GetSessionDetails()
        {
            // Unlike the polling methods, this and the getters below let request and JSON errors
            // reach the caller.
            return Request<SessionDetails>(MethodUris.sessionDetails, null, ClassId);
        }

        public List<Models.Participant> GetParticipants()
        {
            // All pages are fetched before the list is returned.
            return RequestPages<SessionParticipantsResponse>(MethodUris.sessionParticipants, ClassId).participants;
        }

        public List<SlideInstance> GetSlideHistory()
        {
            return RequestPages<SessionSlideHistoryResponse>(MethodUris.sessionSlideHistory, ClassId).slides;
        }

        public BaseQuestion GetPolledSlide(string questionId)
        {
            // The raw reply is deserialized through questionConverter, together with the ISO date
            // converter.
            return JsonConvert.DeserializeObject<BaseQuestion>(Request(MethodUris.polledSlide, null, ClassId, questionId), questionConverter, jsonDateConverter);
        }

        public List<DojoResponse> GetSlideResponses(string questionId)
        {
            return RequestPages<SlideResponsesResponse>(MethodUris.slideResponses, ClassId, questionId).participantResponses;
        }
        #endregion

        #region Polling
        /// <summary>
        /// Sends the question to the participants and opens polling on it.
        /// </summary>
        /// <returns>The question's polling id, or null when the server refused it</returns>
        public string StartPolling(BaseQuestion question)
        {
            try
            {
                // The id and state change only when the request succeeds; on failure both keep
                // their previous values and null is returned.
                CurrentQuestionId = Request<PollSlideResponse>(MethodUris.pollSlide, question, ClassId).questionId;
                CurrentState = SessionState.PRESENTATION_POLLING;
                return CurrentQuestionId;
            }
            catch (Exception ex)
            {
                Failure(ex);
                return null;
            }
        }

        /// <summary>
        /// Closes polling on the question (the current one when none is given); clearDisplay also
        /// takes it off the participants' screens.
        /// </summary>
        public void EndPolling(bool clearDisplay, string questionId = null)
        {
            try
            {
                // With no questionId given, the current one is closed. If clearDisplay is set,
                // ClearDisplay then moves the state to WAITING; it catches its own errors, so a
                // failed clear leaves POLLING_CLOSED.
                Request(MethodUris.closePolling, null, ClassId, questionId ?? CurrentQuestionId);
                CurrentState = SessionState.POLLING_CLOSED;
                if (clearDisplay)
                    ClearDisplay(null);
            }
            catch (Exception ex)
            {
                Failure(ex);
            }
        }

        /// <summary>
        /// Shows the chart to the participants, and the correct answer when the results say so.
        /// </summary>
        public void ShowResults(string questionId, ChartResults results)
        {
            // Review swallows its own failures, so the correct-answer request is still sent when
            // the chart request failed; either success sets the state to REVIEW.
            Review(MethodUris.reviewChart, questionId, results);
            if (results.showCorrectAnswer)
                Review(MethodUris.reviewCorrect, questionId, results);
        }

        public void ShowHotspotResults(string questionId, bool showCorrect)
        {
            // A single request; whether the correct spots show is carried in the body's
            // showCorrectAnswer.
            Review(MethodUris.reviewHotspot, questionId, new ChartResults() { showCorrectAnswer = showCorrect });
        }

        void Review(RequestData data, string questionId, ChartResults results)
        {
            try
            {
                // The results object is the JSON body, with null fields left out.
                Request(data, results, ClassId, questionId);
                CurrentState = SessionState.REVIEW;
            }
            catch (Exception ex)
            {
                Failure(ex);
            }
        }

        /// <summary>
        /// Replaces what the participants see with message (nothing when null).
        /// </summary>
        public void ClearDisplay(string message)
        {
            try
            {
                // With a null message, the null-ignoring write settings leave the message field
                // out of the body.
                Request(MethodUris.displayMessage, new GenericMessageRequest() { message = message }, ClassId);
                CurrentState = SessionState.WAITING;
            }
            catch (Exception ex)
            {
                Failure(ex);
            }
        }

        public bool SendChat(string message)
        {
            try
            {
                // Failures are mapped by Failure and reported only as false.
                Request(MethodUris.sendChat, new GenericMessageRequest() { message = message }, ClassId);
                return true;
            }
            catch (Exception ex)
            {
                Failure(ex);
                return false;
            }
        }
        #endregion

        #region Teams and leaderboards
        /// <summary>
        /// The teams, with their ids, come back as a teams event.
        /// </summary>
        public void StartTeamMode(RequestTeam[] teams)
        {
            try
            {
                // The team list goes out with a new TeamModeData as its client data.
                Request(MethodUris.enableTeamsMode, new EnableTeamRequest() { teams = teams, clientJsonData = new TeamModeData() }, ClassId);
            }
            catch (Exception ex)
            {
                Failure(ex);
            }
        }

        public void EndTeamMode()
        {
            try
            {
                Request(MethodUris.disableTeamsMode, null, ClassId);
            }
            catch (Exception ex)
            {
                Failure(ex);
            }
        }

        public IEnumerable<PollingTeam> GetSessionTeams()
        {
            // A reply without a teams list gives an empty sequence rather than null.
            return Request<SessionTeamsResponse>(MethodUris.getSessionTeams, null, ClassId).teams ?? new PollingTeam[0];
        }

        public ParticipantLeaderBoard GetSessionLeaders()
        {
            // Errors reach the caller here, while GetTeamLeaders below catches them and returns
            // null.
            return RequestPages<ParticipantLeaderBoard>(MethodUris.getSessionLeaders, ClassId);
        }

        /// <returns>null when the server did not answer</returns>
        public TeamLeadersResponse GetTeamLeaders()
        {
            try
            {
                return RequestPages<TeamLeadersResponse>(MethodUris.getTeamLeaders, ClassId);
            }
            catch (Exception ex)
            {
                Failure(ex);
                return null;
            }
        }
        #endregion

        #region Requests
        string Request(RequestData data, object body, params string[] args)
        {
            // The base URL, the method's path and args (class id, then question id where used) are
            // combined by JalraTix.ConstructUri; a null body sends no body at all, not the JSON
            // text null.
            return requestHandler.Request(JalraTix.ConstructUri(_url, data.url, args), data.method, data.version,
                body == null ? null : JsonConvert.SerializeObject(body, writeSettings));
        }

        T Request<T>(RequestData data, object body, params string[] args)
        {
            // Replies are read with the date converter only, not with writeSettings.
            return JsonConvert.DeserializeObject<T>(Request(data, body, args), jsonDateConverter);
        }

        /// <summary>
        /// Reads the first page, then the rest through the model's own Load.
        /// </summary>
        T RequestPages<T>(RequestData data, params string[] args) where T : JalraTix.PagingModel
        {
            // The first page comes from a plain request; FetchRemainingData is given the same URI,
            // method and version, so the rest fills in the same object, which is then returned.
            T pages = Request<T>(data, null, args);
            pages.FetchRemainingData(requestHandler, JalraTix.ConstructUri(_url, data.url, args), data.method, data.version, null);
            return pages;
        }

        /// <summary>
        /// Maps a failed request to its error: the type named in the server's error reply, else the
        /// kind of network failure.
        /// </summary>
        DojoPollingException GetError(Exception ex)
        {
            // Checked in order: a non-web exception is INVALID_RESPONSE when it is a JsonException
            // (a reply that failed to parse) and UNKNOWN_ERROR otherwise; then timeout and name
            // resolution; then the server's error reply.
            WebException we = ex as WebException;
            if (we == null)
                return new DojoPollingException(ex is JsonException ? ErrorCodes.INVALID_RESPONSE : ErrorCodes.UNKNOWN_ERROR);
            if (we.Status == WebExceptionStatus.Timeout)
                return new DojoPollingException(ErrorCodes.TIME_OUT);
            if (we.Status == WebExceptionStatus.NameResolutionFailure)
                return new DojoPollingException(ErrorCodes.NAME_RESOLUTION_FAILED);
            // The reply body is looked for under the ResponseBody key of the exception's Data;
            // when it is missing or empty, the code is UNKNOWN_ERROR.
            string body = we.Data["ResponseBody"] as string;
            if (string.IsNullOrEmpty(body))
                return new DojoPollingException(ErrorCodes.UNKNOWN_ERROR);
            // A body that is not valid JSON leaves error null, and that null goes to
            // GetErrorResult.
            DojoMessage error = null;
            try
            {
                error = JsonConvert.DeserializeObject<DojoMessage>(body, messageConverter);
            }
            catch (JsonException)
            {
            }
            return DojoPollingException.GetErrorResult(error);
        }

        DojoPollingResult Failure(Exception ex)
        {
            // The original exception travels with the mapped code in the result.
            return DojoPollingResult.CreateFailure(GetError(ex).FailureCode, ex);
        }
        #endregion

        #region Websocket
        /// <summary>
        /// Splits the transport's text into "len|message" frames; a frame may end in a later read.
        /// </summary>
        private void Atmosphere_ReceivedMessage(string data)
        {
            // Messages are gathered under the lock and handled after it is released, so acks and
            // event handlers never run while pending is locked.
            List<string> messages = new List<string>();
            lock (pending)
            {
                pending.Append(data);
                while (pending.Length > 0)
                {
                    // For example, with "5|hello3|ab" buffered, "hello" is taken and 7 characters
                    // removed, leaving "3|ab"; that frame needs 3 characters but only 2 have
                    // arrived, so the loop stops until the next read.
                    string text = pending.ToString();
                    int bar = text.IndexOf('|');
                    int length;
                    // With no bar or no number before it, all the buffered text becomes one
                    // message and the buffer is emptied; HandleMessage then drops it unless it
                    // starts with "{".
                    if (bar < 0 || !int.TryParse(text.Substring(0, bar), out length))
                    {
                        // Heartbeat padding, or a message sent without its length
                        pending.Clear();
                        messages.Add(text);
                    }
                    else if (text.Length - bar - 1 < length)
                        break;
                    else
                    {
                        // Removes the length digits, the bar and the frame body, so any next frame
                        // starts at index 0.
                        pending.Remove(0, bar + 1 + length);
                        messages.Add(text.Substring(bar + 1, length));
                    }
                }
            }
            messages.ForEach(HandleMessage);
        }

        /// <summary>
        /// Acknowledges every bundle and handles its messages once.
        /// </summary>
        private void HandleMessage(string text)
        {
            // Text that is not a JSON object, after leading whitespace, is ignored without
            // parsing.
            if (!text.TrimStart().StartsWith("{"))
                return;
            // messageConverter picks the message type; an unparsable message throws out of this
            // handler.
            DojoMessage message = JsonConvert.DeserializeObject<DojoMessage>(text, messageConverter, jsonDateConverter);
            BundleMessage bundle = message as BundleMessage;
            if (bundle == null)
            {
                Dispatch(message);
                return;
            }
            // The ack goes out before the duplicate check, so a resent bundle is acknowledged
            // again even though its messages are skipped; the count is 0 when the bundle has no
            // message list.
            atmosphere.SendMessages(new string[] { JsonConvert.SerializeObject(new BundleAckMessage(bundle.id, bundle.messages?.Count ?? 0)) });
            bool isNew;
            // handledBundles is guarded by the same lock as pending; Add returns false for an id
            // already seen.
            lock (pending)
                isNew = handledBundles.Add(bundle.id);
            if (isNew && bundle.messages != null)
                bundle.messages.ForEach(Dispatch);
        }

        private void Dispatch(DojoMessage message)
        {
            // The first matching check wins, so a message that passes several of these type tests
            // raises only the earliest one's event.
            if (message is ResponseMessage response)
            {
                // A response carrying a point goes to PointResponseReceived; otherwise the
                // responses list, or null, goes to ResponseReceived.
                if (response.pointResponse != null)
                    Raise(() => PointResponseReceived?.Invoke(response.userId, response.deviceId, response.pointResponse, response.timeStamp));
                else
                    Raise(() => ResponseReceived?.Invoke(response.userId, response.deviceId, response.responses?.ToArray(), response.timeStamp));
            }
            else if (message is BaseResponseMessage clear)
                Raise(() => ClearResponseReceived?.Invoke(clear.userId, clear.deviceId, clear.timeStamp));
            else if (message is ParticipantConnectedMessage connected)
                Raise(() => ParticipantConnected?.Invoke(connected));
            else if (message is ParticipantMessage participant)
                Raise(() => ParticipantEventReceived?.Invoke(participant));
            else if (message is SessionChatMessage chat)
                Raise(() => ChatReceived?.Invoke(chat));
            else if (message is SessionTeamsEnabledMessage teams)
                Raise(() => TeamsEventReceived?.Invoke(teams));
            else
                logger.Trace("Polling message not handled: " + message?.type);
        }

        private static void Raise(Action raise)
        {
            // Post is asynchronous, so Raise returns before handlers run; without a context they
            // run at once on the calling thread, the socket's or the reconnect worker's.
            SynchronizationContext context = _syncContext;
            if (context != null)
                context.Post(_ => raise(), null);
            else
                raise();
        }

        private void Atmosphere_LostConnection()
        {
            // Only a loss during a session counts; Exchange returns the earlier value, so only the
            // loss that finds 0 queues Reconnect, and losses during a reconnect are ignored.
            if (ConnectedToSession && Interlocked.Exchange(ref reconnecting, 1) == 0)
                ThreadPool.QueueUserWorkItem(_ => Reconnect());
        }

        /// <summary>
        /// Rejoins the session and reopens the websocket; when that keeps failing the user is asked
        /// whether to keep trying, and a session the server no longer has ends here.
        /// </summary>
        private void Reconnect()
        {
            try
            {
                Raise(() => ConnectionInterrupted?.Invoke());
                while (ConnectedToSession)
                {
                    string reason = null;
                    // ConnectedToSession is checked before every attempt, so EndSession or
                    // Terminate during a reconnect stops further attempts.
                    for (int attempt = 0; attempt < RECONNECT_ATTEMPTS && ConnectedToSession; attempt++)
                    {
                        Thread.Sleep(RECONNECT_DELAY);
                        try
                        {
                            JoinSession();
                            // The old socket's half frame is dropped, while handledBundles is
                            // kept, so bundles resent after reconnecting are acknowledged but not
                            // dispatched twice.
                            lock (pending)
                                pending.Clear();
                            // A failed connect just moves on to the next attempt, leaving reason
                            // as it was.
                            if (atmosphere.Connect(new Uri(webSocketUrl), cookies))
                            {
                                Raise(() => ConnectionReestablished?.Invoke());
                                Raise(() => Reconnected?.Invoke());
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // reason keeps the message of the latest failed attempt;
                            // SESSION_NOT_FOUND means retrying is pointless, so the session ends
                            // at once.
                            DojoPollingException error = GetError(ex);
                            reason = error.Message;
                            if (error.FailureCode == ErrorCodes.SESSION_NOT_FOUND)
                            {
                                EndLocally();
                                Raise(() => SessionEndedUnexpectedly?.Invoke(reason));
                                return;
                            }
                        }
                    }
                    if (!ConnectedToSession)
                        return;
                    bool userRetry = false;
                    // Handler and context are copied first. Send blocks this worker until the
                    // handler returns on the UI context, so userRetry is set before it is read;
                    // with no handler it stays false and the session ends.
                    ConnectionLostEventHandler lost = ConnectionLost;
                    SynchronizationContext context = _syncContext;
                    if (lost != null && context != null)
                        context.Send(_ => lost(reason, out userRetry), null);
                    else if (lost != null)
                        lost(reason, out userRetry);
                    // With userRetry true, the outer loop starts another round of three attempts.
                    if (!userRetry)
                    {
                        EndLocally();
                        Raise(() => SessionEndedUnexpectedly?.Invoke(null));
                    }
                }
            }
            finally
            {
                // Reset in finally so a later loss can start a new reconnect even after this run
                // ended by an exception or a return.
                reconnecting = 0;
            }
        }
        #endregion
    }
}
