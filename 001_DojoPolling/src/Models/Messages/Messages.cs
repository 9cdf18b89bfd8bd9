/*
 * Message types exchanged over the session connection. DojoMessage holds the type string and keeps
 * any JSON properties no class maps; the subclasses add fields for presenter changes, participant
 * connect, join, leave and focus events, chat messages and bundle acknowledgements, while
 * UnknownMessage adds nothing of its own.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DojoPolling.Models.Messages
{
	public class DojoMessage
	{
		public const string QUEUE_CLEAR = "QUEUE_CLEAR";
		public const string HEARTBEAT = "HEARTBEAT";
		public string type;

		/// <summary>
		/// Newtonsoft stores JSON properties with no matching member here when reading and writes
		/// them back when serializing, so unrecognised fields survive a round trip.
		/// </summary>
		[JsonExtensionData]
		private IDictionary<string, Newtonsoft.Json.Linq.JToken> _extraStuff;

		internal DojoMessage() { }
	}

	public class NewPresenterMessage : DojoMessage
	{
		public const string TYPE = "NEW_PRESENTER";
		public DateTime timeStamp;
		public DojoPolling.Models.Participant sender;
	}

	class BundleAckMessage
	{
		public string id;
		public int numberOfMessages;
		/// <summary>
		/// Defaults to "ACK", the same string as BundleAckEvent.TYPE, so the serialized reply has
		/// the ack event's shape.
		/// </summary>
		public string type = "ACK";

		public BundleAckMessage( string ackId, int count)
		{
			this.id = ackId;
			this.numberOfMessages = count;
		}
	}

	public class ParticipantConnectedMessage : ParticipantMessage
	{
        public const string TYPE = "PARTICIPANT_CONNECTED_TO_SESSION";
        public string deviceType;
		public string deviceOsVersion;
		public string appVersion;
	}

	public class ParticipantDisconnectedMessage : ParticipantMessage
	{
        public const string TYPE = "DISCONNECT";
	}

	public class ParticipantJoinMessage : ParticipantMessage
	{
        public const string TYPE = "PARTICIPANT_JOIN_SESSION";
		public DojoPolling.Models.Participant participant;
	}

	public class ParticipantLeftMessage : ParticipantMessage
	{
	}

	public class ParticipantMessage : DojoMessage
	{
		/// <summary>
		/// Type strings kept on the base class; no subclass shown here declares a TYPE for them.
		/// </summary>
		public const string LEFT_SESSION = "PARTICIPANT_LEFT_SESSION";
		public const string GAINED_FOCUS = "PARTICIPANT_GAINED_FOCUS";
		public const string LOST_FOCUS = "PARTICIPANT_LOST_FOCUS";
		public string userId;
		public string deviceId;
		public DateTime timeStamp;

		internal ParticipantMessage() { }
	}

	public class SessionChatMessage : DojoMessage
	{
        public const string TYPE = "SESSION_MESSAGE";
        public string message;
		public DateTime timeStamp;
		public DojoPolling.Models.Participant sender;
	}

	public class UnknownMessage : DojoMessage
	{
	}
}
