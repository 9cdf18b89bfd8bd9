/*
 * Joins a remote polling session over a web API and then keeps a websocket open to receive bundled
 * messages from the polling server. Initialize creates the single instance that Instance returns,
 * and Terminate disposes it; JoinSession posts the join through the supplied request handler and
 * opens the socket with that handler's cookies. Opening the socket starts a BackgroundWorker whose
 * loop rebuilds each incoming message and hands it to ReceivedMessage, which queues bundles,
 * records their ids and sends an acknowledgement back over the same socket. Network address
 * changes, server close frames and receive failures drop the socket and raise
 * ConnectionDisruption. The worker and the network change handlers both read and clear the shared
 * socket field.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PollingSources.Models;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using System.Threading.Tasks;
using PollingSources.RemotePoll.Models;
using System.Diagnostics;
using PelriZa;

namespace PollingSources.RemotePoll
{
    /// <summary>
    /// Built only through Initialize, since the constructor is private; Instance is null before
    /// Initialize and after Terminate.
    /// </summary>
    internal class RemotePollServer
    {
        /// <summary>
        /// Passed as the last argument of both web API requests made here.
        /// </summary>
        const string APP_KEY = "YOUR_APP_KEY";

        #region Static Members
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static RemotePollServer _instance = null;
        private string _url;
        /// <summary>
        /// Sends both web API calls and supplies the cookies that the websocket reuses.
        /// </summary>
        private IRequestHandler requestHandler;

        internal delegate void ParsingErrorEventHandler(string message, string data);
        internal delegate void ConnectionDisruptionEventHandler();
        
        public static RemotePollServer Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Exposes the protected AddWithoutValidate so a header can be added without
        /// WebHeaderCollection's name checks.
        /// </summary>
        private class myWebHeaderCollection : WebHeaderCollection
        {
            public void AddOverride(string headername, string headerValue)
            {
                AddWithoutValidate(headername, headerValue);
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Raised on the worker thread or the network change thread whenever the socket is lost or
        /// closed by the server, so handlers run on that thread.
        /// </summary>
        public event ConnectionDisruptionEventHandler ConnectionDisruption;


		#endregion

		#region Static Methods


		/// <summary>
		/// Call this method static at application startup to initilize the server.
		/// </summary>
		/// <param name="url">Base address of the web API.</param>
		/// <param name="requestHandler">Handler used to send web API requests.</param>
		public static void Initialize(string url, IRequestHandler requestHandler)
        {
            // An empty url fails before any instance is built, leaving any earlier instance in
            // place.
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("url is required to use the RosterServer");

            _instance = new RemotePollServer(url, requestHandler);
        }

        public static void Terminate()
        {
            // The null-conditional call lets Terminate run before Initialize or twice in a row.
            _instance?.Dispose();
            _instance = null;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Path, HTTP method and version string handed to the request handler; JoinSession passes
        /// the join code alongside the join path.
        /// </summary>
        static PelriZa.RequestData JoinSessionRequest = new PelriZa.RequestData("student-polling/class/{0}/remotePoll", "POST", "02");
        static PelriZa.RequestData SubmitResponsesRequest = new PelriZa.RequestData("student-polling/class/session/remotePoll/slide/response", "PUT", "02");

        /// <summary>
        /// Size of the receive buffer; a longer message arrives over several receives that the
        /// worker joins.
        /// </summary>
        private const int MessageBufferSize = 8193;
        /// <summary>
        /// Set when a socket opens and after each complete incoming message.
        /// </summary>
        private DateTime _lastMessage = DateTime.Now;

        private ClientWebSocket socket;
		/// <summary>
		/// Shared by connect and the worker's receives; replaced after a connect timeout because a
		/// cancelled source stays cancelled.
		/// </summary>
		private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

		// bundleid/number of messages
		private SortedList<string, int> _oldBundleIds = new SortedList<string, int>();
		/// <summary>
		/// Bundles parsed from incoming messages wait here until ReceivedMessage drains them in
		/// arrival order; a bundle acknowledgement from the server empties it.
		/// </summary>
		private Queue<BundleMessage> _bundleMessages = new Queue<BundleMessage>();

        private BackgroundWorker _worker;
		/// <summary>
		/// Both converters are handed to the deserializer in ReceivedMessage.
		/// </summary>
		internal RemotePollJSONConverter remotePollJSONConverter = new RemotePollJSONConverter();
		internal readonly IsoDateTimeConverter jsonDateConverter = new IsoDateTimeConverter();
		internal JsonSerializerSettings jsonSettings = new JsonSerializerSettings();

		#endregion

		#region Constructor

		private RemotePollServer(string url, IRequestHandler serverHandler)
        {
			_url = url;
            requestHandler = serverHandler;
            // Subscriptions to static events, removed in Dispose; until Terminate runs, these
            // events keep the instance reachable.
            NetworkChange.NetworkAddressChanged += networkchange_NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += networkchange_NetworkAvailabilityChanged;

		}

		#endregion Constructor

		#region Public Methods

		//Join a RemotePoll Session
		public string JoinSession(string joinCode)
		{
            try
            {
                RequestData req = JoinSessionRequest;
                // Every join sends the same location id, because JoinRequest copies it from a
                // static GUID.
                var joinRequest = new JoinRequest();
                var response = requestHandler.Request(JalraTix.ConstructUri(_url, req.url, new string[] { joinCode }), req.method, req.version, JsonConvert.SerializeObject(joinRequest), 10000, APP_KEY);
                // Only responseWareSessionId from the reply is returned to the caller.
                JoinResponse jr = JsonConvert.DeserializeObject<JoinResponse>(response);

                // A websocket that does not open fails the join.
                if (!OpenConnection(JalraTix.ConstructUri(_url, "polling-server/remotePollParticipant/v01/websocket"), requestHandler.GetCookies()))
                    throw new WebSocketException("RemotePoll websocket did not open");

                return jr.responseWareSessionId;
            }
            catch (Exception e)
            {
                // Any failure, including the websocket not opening, is logged and then rethrown to
                // the caller.
                logger.Error(e, "Error Joining RemotePoll");
                throw e;
            }

		}

		//Submit Responses to a RemotePoll Session
		public bool SubmitResponsesSession(List<SubmitResponse> responses)
		{
            // Returns false when the request or the parsing of its reply fails; the failure is logged.
            try
            {
                RequestData req = SubmitResponsesRequest;
                var submitResponsesRequest = new SubmitResponsesRequest();
                // The caller's list replaces the default empty one, so its entries are serialized
                // under bundledResponses.
                submitResponsesRequest.bundledResponses = responses;
                var response = requestHandler.Request(JalraTix.ConstructUri(_url, req.url), req.method, req.version, JsonConvert.SerializeObject(submitResponsesRequest), 10000, APP_KEY);
                // The parsed reply is discarded; the call only turns an unparsable reply into an
                // exception that yields false.
                JsonConvert.DeserializeObject<JoinResponse>(response);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error Submitting Responses");
                return false;
            }

			return true;
		}


        #endregion

        #region Events

        #endregion

        #region Private Methods

        /// <summary>
        /// Moves the DoWork subscription from the old worker to the new one so each assigned worker
        /// runs worker_DoWork with the socket passed to RunWorkerAsync.
        /// </summary>
        private BackgroundWorker worker
        {
            get { return _worker; }
            set
            {
                if (_worker != null)
                    _worker.DoWork -= worker_DoWork;
                _worker = value;
                if (_worker != null)
                    _worker.DoWork += worker_DoWork;
            }
        }

        /// <summary>
        /// A socket in any state other than Open is left as it is, but the network handlers are
        /// removed in every case.
        /// </summary>
        private void Dispose()
        {
            if (socket != null && socket.State == WebSocketState.Open)
            {
                socket.Abort();
                socket.Dispose();
                socket = null;
            }
            NetworkChange.NetworkAddressChanged -= networkchange_NetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged -= networkchange_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// True only while a socket exists and reports Open; a socket that is still connecting
        /// counts as disconnected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (socket != null && socket.State == WebSocketState.Open)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Joins cookies as name=value pairs separated by "; ", so cookies a=1 and b=2 give "a=1;
        /// b=2"; an empty list yields null.
        /// </summary>
        private string MakeCookie(List<Cookie> cookies)
        {
            String cookieString = null;

            foreach (Cookie c in cookies)
            {
                if (!String.IsNullOrEmpty(cookieString))
                    cookieString += "; ";

                cookieString += c.Name + "=" + c.Value;
            }
            return cookieString;
        }

        private bool OpenConnection(string uri, List<Cookie> cookies)
        {
			uri = uri.Replace("https://", "wss://");
			uri = uri.Replace("http://", "ws://");

			//Cleanup Old Sockets if Needed
			if (socket != null)
            {
                // A socket still connecting, open or mid-close is asked to close first; one
                // already aborted, closed or never started is simply dropped.
                if (socket.State != WebSocketState.Aborted && socket.State != WebSocketState.Closed && socket.State != WebSocketState.None)
                {
                    if (socket.State != WebSocketState.CloseSent && socket.State != WebSocketState.Closed)
                        socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", new CancellationToken());
                    // Wait up to 5 seconds to close gracefully.
                    DateTime closeStart = DateTime.Now;
                    while (socket.State != WebSocketState.Closed && (DateTime.Now - closeStart).TotalMilliseconds < 5000)
                    {
                        // Polls every millisecond because CloseAsync is not awaited; after the
                        // deadline the socket is dropped in whatever state it reached.
                        Thread.Sleep(1);
                    }
                }
                socket = null;
            }

            // A fresh ClientWebSocket on every open, because one instance can connect only once.
            socket = new ClientWebSocket();

			/**each cookie gets classified as either an api cookie (domain starting with "api") or an app cookie,
			 * only app cookies are to be added to the wss connection.  Since the app is configured to store cookies based on locale/app, it means we need to be careful not to be adding api cookies */
			foreach (Cookie c in cookies)
			{
				// The cookie container is created on the first cookie, so with no cookies the
				// socket has no container at all.
				if (socket.Options.Cookies == null)
				{
					socket.Options.Cookies = new CookieContainer();
				}
				if (!c.Domain.StartsWith("api"))
				{
					socket.Options.Cookies.Add(new Uri(uri), c);
				}
			}

			//Setup Proxy
			IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The system default proxy is used unless it bypasses this address.
            if (proxy != null && !proxy.IsBypassed(new Uri(uri)))
            {
                socket.Options.Proxy = proxy;
                logger.Warn("PollingServer using Default Proxy '" + proxy.GetProxy(new Uri(uri)).ToString() + "'");
            }
            
			//Setup CancellationToken for Open
			CancellationToken taskToken = cancelTokenSource.Token;
            //Run open connection task
            socket.ConnectAsync(new Uri(uri), taskToken);

            //Qucik Wait for Open to Connect
            DateTime waitUntil = DateTime.Now.AddSeconds(2.0);
            // ConnectAsync is not awaited; its progress is polled every 10 ms for up to two
            // seconds.
            while (socket.State == WebSocketState.Connecting)
            {
                Thread.Sleep(10);
                if (DateTime.Now > waitUntil)
                {
                    // A timeout cancels the shared token and installs a new source, since the
                    // worker and later connects take their token from that field; the half-open
                    // socket is dropped and the open fails.
                    cancelTokenSource.Cancel();
                    cancelTokenSource = new CancellationTokenSource();
                    socket = null;
                    return false;
                }
            }

            //Check Connection is Open
            if (socket.State == WebSocketState.CloseReceived)
            {
                // A server close during the handshake is answered with a close of our own and
                // counts as a failed open.
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, String.Empty, CancellationToken.None);
                logger.Trace("PollingServer received Close message");
                return false;
            }
            // Any other state that is not Open also fails the open, and no worker is started.
            if (socket.State != WebSocketState.Open)
            {
                logger.Trace("PollingServer received " + socket.State + " message");
                return false;
            }

			//Start Background Worker for Receiving Messages
			logger.Trace("PollingServer received Open message");
			// One new worker per socket; the socket goes in as the argument so the loop keeps its
			// own reference even if the field is later cleared or replaced.
			worker = new BackgroundWorker();
            worker.RunWorkerAsync(socket);
            _lastMessage = DateTime.Now;
            return true;
        }

        public void SendMessage(string data)
        {
			// Sends nothing when there is no open socket; the send task is not awaited, so send
			// errors are not reported here.
			if (socket != null && socket.State == WebSocketState.Open)
            {
                var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(data));
                socket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }

        /// <summary>
        /// Reports true without checking the socket.
        /// </summary>
        public bool TestConnection()
        {
            return true;
        }

        public void CloseConnection()
        {
            if (socket != null && socket.State == WebSocketState.Open)
            {
                // Waits at most five seconds for the close frame to go out, then disposes either
                // way; a socket that is not open is left untouched.
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, String.Empty, CancellationToken.None).Wait(5000);
                socket.Dispose();
                socket = null;
            }
        }

        #endregion

        #region Event Handlers

        private void networkchange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // if (ipchanged fired with no wifi connection) we will still have a valid wifi driver, but will have a closed websocket trying to spin up, this will make sure certain conditions aren't met.
            if (socket != null && socket.State == WebSocketState.Open)
            {
                // Stop open socket.
                socket.Abort();
                // Clearing the field means the worker's later identity checks against socket no
                // longer match this socket.
                socket.Dispose();
                socket = null;
                ConnectionDisruption?.Invoke();
            }
        }

        /// <summary>
        /// No action is taken on availability changes, whatever the socket state.
        /// </summary>
        private void networkchange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (socket != null && socket.State == WebSocketState.Open)
            {
                //not Handled.
            }
        }

        #endregion

        #region Background Worker
        /// <summary>
        /// This background task handles incoming data and passes it to the data containers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			//Setup Cancellation Token for Big While Loop
			WebSocketReceiveResult result = null;
			byte[] buffer = new byte[MessageBufferSize];
			ArraySegment<byte> receiveBuffer = new ArraySegment<byte>(buffer);
			// Token captured once, so a later replacement of cancelTokenSource does not reach this
			// loop.
			CancellationToken receiveToken = cancelTokenSource.Token;
			StringBuilder messages = new StringBuilder();
			string message = null;
			// The loop works on the socket it was started with, not on the shared field.
			ClientWebSocket ws = (ClientWebSocket)e.Argument;
			
			// Runs until this socket leaves Open, for example after our close reply to a server
			// Close frame or an abort elsewhere.
			while (ws != null && ws.State == WebSocketState.Open)
            {
                try
                {

                    do
                    {
                        // Each receive blocks this worker thread; fragments are appended until
                        // EndOfMessage, so a message larger than the buffer is rebuilt whole.
                        Task<WebSocketReceiveResult> receiveResult = ws.ReceiveAsync(receiveBuffer, receiveToken);
                        receiveResult.Wait();
                        result = receiveResult.Result;
                        Thread.Sleep(10);
                        // On a Close frame our side is closed only while the shared field is set,
                        // and listeners are told; the loop then ends because the socket is no
                        // longer Open.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            if (socket != null)
                            {
                                logger.Warn("WebSocket closed");
                                // close our side of the connection.
                                ws.CloseAsync(WebSocketCloseStatus.NormalClosure, String.Empty, CancellationToken.None).Wait();
                                // no matter whatwas wrong, our response needs to be reset to our initial connection status.
                                ConnectionDisruption?.Invoke();
                            }
                        }
                        else
                        {
                            // Decodes only the bytes this receive filled, as given by
                            // result.Count.
                            messages.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                        }
                    }
                    while (!result.EndOfMessage);

                    logger.Trace("Message Received (" + messages.Length + ")");
                    message = messages.ToString();
                    // Cleared before dispatch so the next message starts empty.
                    messages.Clear();
                    // Runs on this worker thread; ReceivedMessage catches its own errors, so a bad
                    // message does not end the loop.
                    ReceivedMessage(message);
                    _lastMessage = DateTime.Now;
                }
                catch (Exception ex)
                {
                    // Failures in the blocking receive surface from Wait as an AggregateException,
                    // which has an InnerException, so they end the worker; an exception without
                    // one is logged and the loop receives again.
                    logger.Error(ex, "Exception fired during socket loop " + ex.Message, ex.StackTrace);

                    // Something bad has happened...dump some details

                    if (ex.InnerException != null)
                    {
                        //detect if we should exit
                        if (ws != null)
                        {
                            if (ws.State == WebSocketState.Open)
                                ws.Abort();
                            ws.Dispose();
                            // The shared field is cleared only if it still refers to this socket,
                            // so a newer socket from a later open is kept.
                            if (socket == ws)
                                socket = null;
                        }
                        ConnectionDisruption?.Invoke();
                        return;
                    }
                }
            } 
            // Normal exit after the socket leaves Open releases it the same way and reports the
            // disruption.
            if (ws != null)
            {
                if (ws.State == WebSocketState.Open)
                    ws.Abort();
                ws.Dispose();
                if (socket == ws)
                    socket = null;
            }
            ConnectionDisruption?.Invoke();
        }

        private void ReceivedMessage( string data )
        {
            DojoMessage dojoMessage = null;
            try
            {
                try
                {
                    // Parses with both converters; the casts below expect the result to be the
                    // subtype matching its type string, and a mismatch throws and is logged by the
                    // inner catch.
                    dojoMessage = JsonConvert.DeserializeObject<DojoMessage>(data, remotePollJSONConverter, jsonDateConverter);

                    if (dojoMessage != null)
                    {
                        if (dojoMessage.type == BundleAckEvent.TYPE)
                        {
                            BundleAckEvent bundleAckEvent = (BundleAckEvent)dojoMessage;
                            // A bundle acknowledgement from the server drops every bundle still
                            // waiting in the queue.
                            _bundleMessages.Clear();
                        }
                        else if (dojoMessage.type == FailedAckEvent.TYPE)
                        {
                            FailedAckEvent failedAckEvent = (FailedAckEvent)dojoMessage;
                            // A failed acknowledgement is only logged; no bundle is sent again.
                            logger.Trace("FAILED_ACK received for Bundle " + failedAckEvent.id);
                        }
                        else if (dojoMessage.type == BundleMessage.TYPE)
                        {
                            _bundleMessages.Enqueue((BundleMessage)dojoMessage);
                        }
                        else
                        {
                            // Any other type is logged as arriving outside a bundle and otherwise
                            // ignored.
                            logger.Error("Message came in outside of bundle " + dojoMessage.type);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure does not skip the drain below, so bundles already queued are
                    // still acknowledged.
                    logger.Error(ex, "Exception occurred while parsing atmosphere data.");
                    logger.Trace(data);
                }

				//Continue with Bundle
				while (_bundleMessages.Count > 0)
				{
					//Check Bundle
					BundleMessage bundle = _bundleMessages.Dequeue();
					DateTime start = DateTime.Now;
					
					// For bundle "b1" with 3 messages, the first arrival stores b1 with 3 and
					// sends an ack for (b1, 3); a later arrival finds b1, empties the rest of the
					// queue, and still sends the ack for (b1, 3); ids stay recorded for the life
					// of the instance.
					if (!_oldBundleIds.ContainsKey(bundle.id))
					{
						logger.Trace("Processed Bundle " + bundle.id + " with " + bundle.messages.Count + " messages in " + (DateTime.Now - start).TotalMilliseconds + "ms.");
						_oldBundleIds.Add(bundle.id, bundle.messages.Count);
					}
					else
					{
						// Bundles queued behind a repeat are neither recorded nor acknowledged in
						// this pass.
						_bundleMessages.Clear();
						logger.Trace("Skipped repeat Bundle " + bundle.id + " with " + bundle.messages.Count + " messages.");
					}
							
					// Send Ack
					SendMessage( JsonConvert.SerializeObject( new BundleAckMessage( bundle.id, bundle.messages.Count )));
				}
            }
            catch (Exception e)
            {
                // Errors while draining the queue or sending an acknowledgement are logged
                // together with the raw message text.
                logger.Error(e, "Failed to process message '" + data + "'");
            }
        }
        #endregion
    }
}
