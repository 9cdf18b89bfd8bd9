using DojoPolling.Models.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using DojoPolling.Models.Questions;
using System.Net.Security;
using System.Diagnostics;
using System.Net.Sockets;
using LorvoniaAnalytics;
using System.Net.NetworkInformation;

namespace DojoPolling
{
    /// <summary>
    /// This class manages websocket connections and implements some of the features of the Atmosphere framework.
    /// </summary>
    internal class Atmosphere
    {
        //Time the last message was processed
        DateTime _lastMessageTime = DateTime.Now;

        //List of transports to try
        List<SupportedTransports> _transportsToTry = new List<SupportedTransports>();

        /// <summary>
        /// NLogger instance for logging
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Atmosphere header constants
        public const string TRACKING_ID = "X-Atmosphere-tracking-id";
        public const string FRAMEWORK = "X-Atmosphere-Framework";
        public const string TRANSPORT = "X-Atmosphere-Transport";
        public const string TRACK_MESSAGE_SIZE = "X-Atmosphere-TrackMessageSize";
        public const string PROTOCOL = "X-Atmo-Protocol";
        #endregion


        /// <summary>
        /// Transport property that hooks and unhooks the transport's events when its value changes
        /// </summary>
        private ITransport withEventsField__transport;
        /// <summary>
        /// Assigning a new transport unhooks the old one's events, so stale transports cannot raise
        /// messages or disruptions here.
        /// </summary>
        ITransport _transport
        {
            get { return withEventsField__transport; }
            set
            {
                if (withEventsField__transport != null)
                {
                    withEventsField__transport.ConnectionDisruption -= TransportConnectionDisruption;
                    withEventsField__transport.ReceivedMessage -= TransportReceivedData;
                }
                withEventsField__transport = value;
                if (withEventsField__transport != null)
                {
                    withEventsField__transport.ConnectionDisruption += TransportConnectionDisruption;
                    withEventsField__transport.ReceivedMessage += TransportReceivedData;
                }

            }
        }
        /// <summary>
        /// Tracks the intended state, because the socket alone may not notice a silent disconnect.
        /// </summary>
        bool shouldBeConnected = false; //underlying socket may not detect disconnection
        ITransport _websocketTransport = null;
        string firstMessage;

        public enum SupportedTransports
        {
            NONE,
            WEBSOCKETS,
            WEBSOCKET4NET

        }

        #region Event Handlers
        internal delegate void ConnectionDisruptionEventHandler();
        public delegate void LostConnectionEventHandler();
        internal delegate void ParsingErrorEventHandler(string message, string data);
        internal delegate void ReceivedMessageEventHandler(string data);
        public event ReceivedMessageEventHandler ReceivedMessage;
        public event ParsingErrorEventHandler ParsingError;
        public event LostConnectionEventHandler LostConnection;
        #endregion

        /// <summary>
        /// Open a websocket connection to the given url.
        /// </summary>
        /// <returns>true if the connection was established</returns>
        public bool Connect(Uri url, List<Cookie> cookies)
        {
            if (_transport != null)
            {
                if (_transport.IsConnected)
                    _transport.CloseConnection();
            }

            if (shouldBeConnected)
                logger.Error("Attempting to connect to websocket while websocket is alread connected");

            try
            {
                //Open connection using Websocket transport
                _transport = new WebsocketTransport();
                logger.Trace("Atmosphere using " + _transport.Name);
                firstMessage = null;
                shouldBeConnected = _transport.OpenConnection(url, cookies);
            }
            catch (Exception ex)
            {
                shouldBeConnected = false;
                logger.Error(ex, "Exception trying to open a websocket connection.");
            }

            if (ShouldBeConnected)
                logger.Trace("Atmosphere connection established");
            else
                logger.Trace("Atmosphere connection failed");

            return shouldBeConnected;
        }


        public void Disconnect()
        {
            logger.Trace("Disconnect");

            if (_transport != null)
            {
                _transport.CloseConnection();
            }
            shouldBeConnected = false;
            
        }

        public void AddTransport(SupportedTransports newTransport)
        {
            if (!_transportsToTry.Contains(newTransport))
                _transportsToTry.Add(newTransport);
        }

        public bool ShouldBeConnected
        {
            get { return shouldBeConnected; }
        }
        public bool IsConnected
        {
            get
            {
                if (_transport != null)
                    return _transport.IsConnected;
                else
                    return false;
            }
        }
        public bool HasReceivedMessage
        {
            get
            {
                if (_transport != null)
                    return _transport.HasReceivedMessage;
                else
                    return false;
            }
        }

        public SupportedTransports TransportUsed
        {
            // Always reports WEBSOCKETS, whatever was passed to AddTransport.
            get { return SupportedTransports.WEBSOCKETS; }
        }
        public DateTime LastMessageTimeStamp
        {
            get { return _lastMessageTime; }
        }

        public void SendMessage(string data)
        {
            if (_transport != null)
                if (_transport.IsConnected)
                    _transport.SendMessage(data);
        }
        /// <summary>
        /// Chunk message. Intended for passing to transports
        /// </summary>
        /// <param name="data">Array of messages to send in one blob</param>
        public void SendMessages(string[] data)
        {
            StringBuilder longMessage = new StringBuilder(1000);
            foreach (var st in data)
            {
                //build "length|message" sequence of messages
                longMessage.Append(st.Length.ToString() + "|" + st);
            }
            SendMessage(longMessage.ToString());
        }

        /// <summary>
        /// Aborts the transport and reports the lost connection
        /// </summary>
        public void Abort()
        {
            logger.Trace("Websocket Abort called", Environment.StackTrace);
            if (_transport != null)
                _transport.Abort();

            if (LostConnection != null)
                LostConnection();
        }
        #region Private methods

        /// <summary>
        /// Raised by the transport; the transport is disposed and cleared so LostConnection fires
        /// only once per transport.
        /// </summary>
        private void TransportConnectionDisruption()
        {
            logger.Info("Atmosphere connection disruption detected.", Environment.StackTrace);
            if (_transport != null)
            {
                _transport.Dispose();
                _transport = null;
                if (LostConnection != null)
                    LostConnection();
            }
        }

        /// <summary>
        /// Nofication that data has been read
        /// </summary>
        /// <param name="data"></param>
        private void TransportReceivedData(string data)
        {
            ProcessMessage(data);
        }

        /// <summary>
        /// Passes a full message received from the transport on to the consumer; the first one after
        /// connecting is the Atmosphere handshake "len|uuid|heartbeat interval|padding|" and is kept here.
        /// Exceptions raised while handling it are reported through ParsingError.
        /// </summary>
        /// <param name="message">The data read from the transport as is</param>
        private void ProcessMessage(string message)
        {
            if (firstMessage == null)
            {
                firstMessage = message;
                _lastMessageTime = DateTime.Now;
                return;
            }
            // Exceptions from consumers are reported through ParsingError, so they never reach the
            // transport's receive loop.
            try
            {
                if (ReceivedMessage != null)
                {
                    ReceivedMessage(message);
                }
            }
            catch (Exception ex)
            {
                if (ParsingError != null)
                    ParsingError(ex.Message, ex.StackTrace);
            }
            _lastMessageTime = DateTime.Now;
        }

        #endregion
    }
}
