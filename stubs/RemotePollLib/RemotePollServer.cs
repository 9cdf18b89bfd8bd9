// Stand-in for RemotePollLib, the library that bridges USB clicker receivers and presenter cards to the
// remote-poll server (vendor hardware code, not served by any registry). No hardware is attached: clickers are
// not supported here, no receiver is ever found, no presenter-card command arrives, and starting the hub fails.
// Only the members that 002, 008 and 013 call are here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace RemotePollLib
{
	public class ReceiverModel
	{
		public string serialNumber;
		public string version;
		public int channel;
	}

	public static class RemotePollServer
	{
		public enum PresenterCardCommands { Next, Previous, Repoll, Black, Clear }

		public class CommandArgs : EventArgs
		{
			public PresenterCardCommands Command;
		}

		static SynchronizationContext uiContext;

		public static event EventHandler StatusChanged;
		public static event EventHandler ReceiversChanged;
		public static event EventHandler<CommandArgs> CommandReceived;

		/// <summary>No receiver hub is attached to this machine.</summary>
		public static bool IsSupported => false;
		public static bool IsRunning { get; private set; }
		public static bool HasFailed { get; private set; }
		/// <summary>Connected to the receiver hub; never, as none is attached.</summary>
		public static bool IsConnected => false;
		/// <summary>Joined to a polling session's remote-poll server.</summary>
		public static bool IsJoined { get; private set; }
		/// <summary>The hub is up but has not joined the session's server.</summary>
		public static bool ServerNotConnected => IsConnected && !IsJoined;

		public static BindingList<ReceiverModel> Receivers { get; } = new BindingList<ReceiverModel>();
		public static List<int> ForcedChannels { get; set; }

		public static void SetUIContext(SynchronizationContext context)
		{
			uiContext = context;
		}

		public static SynchronizationContext GetUIContext()
		{
			return uiContext;
		}

		/// <summary>Starts the hub; with no hardware attached it fails at once.</summary>
		public static void Start()
		{
			IsRunning = true;
			HasFailed = true;
			StatusChanged?.Invoke(null, EventArgs.Empty);
		}

		public static void Stop()
		{
			IsRunning = false;
			IsJoined = false;
			HasFailed = false;
			StatusChanged?.Invoke(null, EventArgs.Empty);
			ReceiversChanged?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>Joins the session's remote-poll server; only a connected hub can.</summary>
		public static void JoinSession(string remotePollServerUrl, string joinCode)
		{
			IsJoined = IsConnected && !string.IsNullOrEmpty(remotePollServerUrl) && !string.IsNullOrEmpty(joinCode);
			StatusChanged?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>The receivers' channels, joined by the separator.</summary>
		public static string GetChannelDisplay(string separator)
		{
			return string.Join(separator, Receivers.Select(r => r.channel.ToString()));
		}
	}
}
