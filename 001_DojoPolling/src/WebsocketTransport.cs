/*
 * Implements the websocket transport behind Atmosphere on ClientWebSocket: OpenConnection rewrites
 * the URL to ws or wss, sends the Atmosphere headers and cookies, waits briefly for the handshake
 * and starts a BackgroundWorker that reads in a loop. The worker raises ReceivedMessage once per
 * complete websocket message and ConnectionDisruption when the socket closes, fails or leaves the
 * Open state. All methods share the single socket field, which close, abort, a network address
 * change and the worker's teardown set to null, and which the other methods check before use.
 */
using DojoPolling.Enums;
using DojoPolling.Models.Messages;
using DojoPolling.Models.Questions;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;

namespace DojoPolling
{
    /// <summary>
    /// Creates a websocket connection using the Atmosphere protocol and .Net Websocket implementation.
    /// </summary>
    class WebsocketTransport : ITransport
    {
        /// <summary>
        /// Local logging class
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Microsoft Websockets as used by .Net available in v4.x framework
        /// </summary>
        System.Net.WebSockets.ClientWebSocket socket = null;
        /// <summary>
        /// ConnectionDisruption is raised on the worker thread, on the network change thread or
        /// asynchronously through BeginInvoke, so handlers cannot assume a particular thread.
        /// </summary>
        public event Atmosphere.ConnectionDisruptionEventHandler ConnectionDisruption;
        public event Atmosphere.ReceivedMessageEventHandler ReceivedMessage;
        public event Atmosphere.ParsingErrorEventHandler ParsingError;

        /// <summary>
        /// Exposes the protected AddWithoutValidate, which adds a header without the
        /// restricted-header checks of Add.
        /// </summary>
        private class myWebHeaderCollection : WebHeaderCollection
        {
            public void AddOverride(string headername, string headerValue)
            {
                base.AddWithoutValidate(headername, headerValue);
            }
        }

        /// <summary>
        /// Set at construction, on each successful open and after each delivered message.
        /// </summary>
        DateTime _lastMessage = DateTime.Now;
        /// <summary>
        /// Sent as the tracking id header on every connect; nothing in this class changes it from
        /// 0.
        /// </summary>
        string _trackingId = "0";
        /// <summary>
        /// Reset on each successful open and set once a complete non-close message has been read.
        /// </summary>
        bool hasReceivedMessage = false;
        /// <summary>
        /// Shared by connect and receive; OpenConnection replaces it after a timed-out connect,
        /// while a running receive loop keeps the token it captured at its start.
        /// </summary>
        System.Threading.CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The network change events are static, so until Dispose the process-wide event lists keep
        /// a reference to this transport.
        /// </summary>
        public WebsocketTransport()
        {

            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(networkchange_NetworkAddressChanged);
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(networkchange_NetworkAvailabilityChanged);
        }

        public string Name
        {
            get { return ".NET Websockets"; }
        }
        /// <summary>
        /// Aborts and releases the socket only when it is Open; a socket in any other state is left
        /// in place. Unhooking with new delegate instances works because delegates compare equal by
        /// target and method.
        /// </summary>
        public void Dispose()
        {
            if (socket != null && socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                logger.Debug("Dispose abort websocket");
                socket.Abort();
                socket.Dispose();
                socket = null;
            }
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(networkchange_NetworkAddressChanged);
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(networkchange_NetworkAvailabilityChanged);
        }

        public bool IsConnected
        {
            get
            {
                if (socket != null)
                {
                    return (socket.State == System.Net.WebSockets.WebSocketState.Open);
                }

                return false;
            }
        }

        /// <summary>
        /// Reports false whenever the socket field is null, even if a message was read before the
        /// field was cleared.
        /// </summary>
        public bool HasReceivedMessage
        {
            get
            {
                if (socket != null)
                    return hasReceivedMessage;
                else
                    return false;
            }
        }

        public DateTime LastMessage
        {
            get { return _lastMessage; }
        }

        /// <summary>
        /// Joins cookies as name=value pairs separated by a semicolon and a space, so a=1 and b=2
        /// give a=1; b=2. An empty list returns null, not an empty string.
        /// </summary>
        string MakeCookie(List<Cookie> cookies)
        {
            string thecookie = null;
            foreach (var cook in cookies)
            {
                if (!string.IsNullOrEmpty(thecookie))
                    thecookie += "; ";
                thecookie += cook.Name + "=" + cook.Value;
            }
            return thecookie;
        }

        /// <summary>
        /// Open a websocket connection to the server using the Atmosphere protocol
        /// Returns true if a connection is established
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cookies"></param>
        /// <returns></returns>
        public bool OpenConnection(Uri url, List<System.Net.Cookie> cookies)
        {
            // Only the lowercase prefixes are rewritten, and Replace changes every occurrence in
            // the string, not just the leading one.
            string URL = url.ToString();
            //For all websocket protocols need to convert https to wss and http to ws
            URL = URL.Replace("https://", "wss://");
            URL = URL.Replace("http://", "ws://");

            //If the socket is still in use close it first. Then create and open a NET.Websocket
            if (socket != null)
            {
                // An existing socket that is already Aborted, Closed or None is simply replaced.
                if (socket.State == System.Net.WebSockets.WebSocketState.Aborted || socket.State == System.Net.WebSockets.WebSocketState.Closed || socket.State == System.Net.WebSockets.WebSocketState.None)
                {
                    ;
                }
                else
                {
                    // For other states a close handshake is started without awaiting it, then the
                    // state is polled every millisecond for up to 5000 ms; the reference is
                    // dropped whether or not Closed was reached.
                    if (socket.State != System.Net.WebSockets.WebSocketState.CloseSent && socket.State != System.Net.WebSockets.WebSocketState.Closed)
                    {
                        socket.CloseAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "Closing", new System.Threading.CancellationToken());
                    }
                    var waitForCloseTime = DateTime.Now;
                    while (socket.State != System.Net.WebSockets.WebSocketState.Closed && (DateTime.Now - waitForCloseTime).TotalMilliseconds < 5000)
                    {
                        Thread.Sleep(1);
                    }
                    socket = null;
                }
            }

            // A fresh ClientWebSocket is needed for each connect, since one instance can connect
            // only once.
            socket = new System.Net.WebSockets.ClientWebSocket();

            // The cookie container is created only when there is at least one cookie, and each
            // cookie is registered for the ws or wss form of the URL; the list itself must not be
            // null.
            foreach (var cook in cookies)
            {
                if (socket.Options.Cookies == null)
                    socket.Options.Cookies = new CookieContainer();

                socket.Options.Cookies.Add(new Uri(URL), cook);
            }

            socket.Options.SetRequestHeader(Atmosphere.FRAMEWORK, "2.2.1");
            socket.Options.SetRequestHeader(Atmosphere.TRANSPORT, "websocket");
            socket.Options.SetRequestHeader(Atmosphere.TRACKING_ID, _trackingId.ToString());
            socket.Options.SetRequestHeader(Atmosphere.TRACK_MESSAGE_SIZE, "true");
            socket.Options.SetRequestHeader(Atmosphere.PROTOCOL, "true");

            // The default proxy is applied unless it bypasses the original http or https URL; the
            // warning logs the proxy address it resolves for that URL.
            IWebProxy proxy = WebRequest.DefaultWebProxy;

            if (proxy != null && !proxy.IsBypassed(url))
            {
                socket.Options.Proxy = proxy;
                logger.Warn("PollingServer using Default Proxy '" + proxy.GetProxy(url).ToString() + "'");
            }

            var token = cancelTokenSource.Token;
            // ConnectAsync is not awaited; the state is polled every 10 ms for up to 2 seconds. On
            // timeout the shared token source is cancelled and replaced with a fresh one, so later
            // connects and receive loops on this instance get a usable token.
            socket.ConnectAsync(new Uri(URL), token);
            var stopWaiting = DateTime.Now.AddSeconds(2.0);
            while (socket.State == System.Net.WebSockets.WebSocketState.Connecting)
            {
                Thread.Sleep(10);
                if (DateTime.Now > stopWaiting)
                {
                    cancelTokenSource.Cancel();
                    cancelTokenSource = new CancellationTokenSource();
                    socket = null;
                    return false;
                }

            }
            // A server that answered the handshake with a close frame gets a close in return that
            // is not awaited; the field keeps that instance and false is returned.
            if (socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
            {
                socket.CloseAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, string.Empty, System.Threading.CancellationToken.None);
                logger.Info("PollingServer returned Close message");
                return false;
            }
            else
            if (socket.State != System.Net.WebSockets.WebSocketState.Open)
            {
                logger.Info("PollingServer returned " + socket.State.ToString() + " message");
                return false;
            }
            else
            {
                logger.Trace("PollingServer returned Open message");
            }

            // Reset before the reader starts so HasReceivedMessage reflects only this connection.
            hasReceivedMessage = false;

            // Assigning the property unhooks DoWork from any previous worker and hooks it to the
            // new one; a loop already running on the old worker is not stopped by this.
            worker = new System.ComponentModel.BackgroundWorker();

            worker.RunWorkerAsync();

            _lastMessage = DateTime.Now;
            return true;
        }
        /// <summary>
        /// Does nothing when the socket is not open. Sends are waited for one at a time, because
        /// the socket allows only one pending send.
        /// </summary>
        public void SendMessage(string data)
        {
            if (socket != null)
                if (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    // The whole string goes out as one UTF-8 text frame with endOfMessage set; the
                    // lock is taken on the current socket instance, so it only serializes senders
                    // of that instance.
                    ArraySegment<byte> buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(data));
                    lock (socket)
                        socket.SendAsync(buffer, System.Net.WebSockets.WebSocketMessageType.Text, true, System.Threading.CancellationToken.None).Wait();
                }
        }
        /// <summary>
        /// Acts only on an Open socket and raises no event; Atmosphere.Abort raises LostConnection
        /// itself.
        /// </summary>
        public void Abort()
        {
            if (socket != null && socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                logger.Debug("Manual abort websocket");
                socket.Abort();
                socket.Dispose();
                socket = null;
            }

        }

        public bool TestConnection()
        {
            return true;
        }

        /// <summary>
        /// Graceful close of the web socket 
        /// </summary>
        public void CloseConnection()
        {
            // CloseOutputAsync sends the close frame without waiting for the server's reply; the
            // wait is capped at 5000 ms and the field is cleared either way. Once the field is
            // null, the worker's close and end-of-loop branches skip ConnectionDisruption.
            if (socket != null && socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, string.Empty, System.Threading.CancellationToken.None).Wait(5000);
                socket = null;
            }
        }

        /// <summary>
        /// An address change tears down an Open socket at once and raises ConnectionDisruption on
        /// the network change thread; the Atmosphere handler then disposes this transport and
        /// reports LostConnection.
        /// </summary>
        private void networkchange_NetworkAddressChanged(object sender, EventArgs e)
        {
            if (socket != null && socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                logger.Error("NetworkAddressChanged abort websocket");
                socket.Abort();
                socket.Dispose();
                socket = null;
                if (ConnectionDisruption != null)
                    ConnectionDisruption();
            }
        }

        /// <summary>
        /// Availability changes are only logged; the socket is left as it is.
        /// </summary>
        private void networkchange_NetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            if (socket != null && socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                logger.Error("NetworkAvailabilityChanged");
            }
        }

        BackgroundWorker withEventsField_worker;
        private BackgroundWorker worker
        {
            get { return withEventsField_worker; }
            set
            {
                if (withEventsField_worker != null)
                {
                    withEventsField_worker.DoWork -= worker_DoWork;
                }
                withEventsField_worker = value;
                if (withEventsField_worker != null)
                {
                    withEventsField_worker.DoWork += worker_DoWork;
                }
            }
        }

        /// <summary>
        /// Loop reading from the websocket synchronously while it is open
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Net.WebSockets.WebSocketReceiveResult result = null;
            // Each receive reads at most 8193 bytes; a chars array of the same length is enough
            // because UTF-8 decoding yields at most one char per byte.
            var buffer = new byte[8193];
            var buff = new ArraySegment<byte>(buffer);
            // Captured once, so a later replacement of cancelTokenSource does not reach this loop,
            // although cancelling the source it came from does.
            var token = cancelTokenSource.Token;
            StringBuilder sb = new StringBuilder();
            // Keeps a character whose bytes are split between two fragments until it is complete.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[buffer.Length];
            string endValue = null;

            // Runs while the field points to an Open socket; clearing the field from another
            // method ends the loop at the next check.
            while (socket != null && socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                try
                {
                    do
                    {
                        // The receive task is waited for synchronously, so its failure surfaces as
                        // an AggregateException whose InnerException holds the cause.
                        var task = socket.ReceiveAsync(buff, token);
                        task.Wait();
                        result = task.Result;

                        // Adds a 10 ms pause after every fragment, so a message split into n
                        // fragments takes at least n times 10 ms to arrive.
                        Thread.Sleep(10);
                        // On a close frame the close handshake is completed and a disruption is
                        // raised; reading then ends without delivering a message.
                        if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                        {
                            if (socket != null)
                            {
                                logger.Info("Atmosphere WebSocket closed", result.CloseStatus + " " + result.CloseStatusDescription);
                                socket.CloseAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, string.Empty, System.Threading.CancellationToken.None).Wait();

                                if (ConnectionDisruption != null)
                                    ConnectionDisruption();
                            }
                        }
                        else
                        {
                            //Get UTF8 text from the buffer
                            sb.Append(chars, 0, decoder.GetChars(buffer, 0, result.Count, chars, 0));
                        }
                    } while (!result.EndOfMessage);

                    // A close frame ends the worker here, skipping the teardown after the loop.
                    if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                        return;

                    hasReceivedMessage = true;

                    logger.Trace("Atmosphere Message Received (" + sb.Length + ")");
                    // The text is copied out and the builder cleared so the next message starts
                    // empty; handlers run synchronously on this worker thread, so a slow handler
                    // delays the next read.
                    endValue = sb.ToString();
                    sb.Clear();

                    if (ReceivedMessage != null)
                        ReceivedMessage(endValue);

                    _lastMessage = DateTime.Now;
                }
                catch (Exception ex)
                {
                    // Exceptions without an InnerException are logged and reading goes on; those
                    // from the waited receive task carry one and end the worker below.
                    logger.Error(ex, $"Exception fired during socket loop '{ex.Message}' " , ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        if (socket != null)
                        {
                            logger.Debug($"Socket state is {socket.State.ToString()}. Description was '{socket.CloseStatusDescription}'");
                            if (socket.State == System.Net.WebSockets.WebSocketState.Open)
                            {
                                logger.Debug("Exception abort websocket");
                                socket.Abort();
                            }

                            // The socket is disposed in any state and the field cleared before the
                            // disruption is signalled.
                            socket.Dispose();
                            socket = null;

                            //Notify Atmosphere asynchronously so that it can disconnect and reconnect
                            //without blocking this loop.
                            if (ConnectionDisruption != null)
                                ConnectionDisruption.BeginInvoke(null,null);
                        }
                        return;
                    }
                }
            }
            // Reached when the socket left the Open state or the field was cleared elsewhere; only
            // a socket still referenced is aborted if Open, disposed, cleared and reported as a
            // disruption.
            logger.Debug("Ending WebSocket handler loop");
            if (socket != null)
            {
                if (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    logger.Debug("Endloop abort websocket");
                    socket.Abort();
                }

                socket.Dispose();
                socket = null;
                if (ConnectionDisruption != null)
                    ConnectionDisruption();
            }
        }
    }
}
